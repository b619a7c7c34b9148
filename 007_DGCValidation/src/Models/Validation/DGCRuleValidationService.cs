/*
 * Checks a health certificate against one country's business rules. Rules are read from the
 * IDGCDataProvider and unpacked by ValidationRuleExtractService. Each successfully extracted rule
 * is run by IDGCRuleValidator against the certificate JSON, and the outcomes are collected into a
 * RulesValidationResult.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DGC.Contract;
using DGC.Contract.Model;
using DGC.Validation.Services;
using Shiny;

namespace DGC.Validation.Models.Validation
{
    public class DGCRuleValidationService : IDGCRuleValidationService
    {
        /// <summary>
        /// Static and mutable, so changing it affects every instance. It is passed to the rule
        /// validator whatever country was used to load the rules.
        /// </summary>
        public static string RulesForCountry = "RS";
        
        public async Task<RulesValidationResult> IsDGCValidAsync(string country, DGC dgc)
        {
            var res = await ruleCheck(country, dgc);
            return res;
        }

        private static async Task<RulesValidationResult> ruleCheck(string country, DGC dgc)
        {
            var storage = ShinyHost.Resolve<IDGCDataProvider>();
            var countryRules = await storage.GetValidationRulesForCountryAsync(country);
            
            var ruleValidator = ShinyHost.Resolve<IDGCRuleValidator>();
            var rulesResult = new List<RuleCheckResult>();

            // With no stored rules, the result holds an empty list.
            if (countryRules != null)
            {
                var extractedRules = await ValidationRuleExtractService.ExtractRules(country, countryRules);

                foreach (var rule in extractedRules)
                {
                    if (rule.Status != RuleExtractionStatus.Success)
                    {
                        // A rule with a bad signature is reported as failed with no message; any
                        // other extraction failure is dropped silently.
                        if (rule.Status == RuleExtractionStatus.InvalidSignature)
                        {
                            rulesResult.Add(new RuleCheckResult(false, rule.Name, rule.Rule, null));
                        }
                        continue;
                    }

                    var result = await ruleValidator.ValidateRuleAsync(dgc.Source, rule.Rule, RulesForCountry, true);
                    // Index 2 on a rule named X gives X2; an index of 0 or below keeps the bare
                    // name.
                    var indexSuffix = rule.Index > 0 ? rule.Index.ToString() : "";
                    rulesResult.Add(new RuleCheckResult(result.success, rule.Name + indexSuffix, rule.Rule, result.message));
                }
            }

            return new RulesValidationResult(rulesResult);
        }
    }
}
