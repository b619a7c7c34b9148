/*
 * Checks a certificate against one CertLogic business rule. It builds a validation payload from
 * the certificate, the destination country and the known value sets, serializes the payload and
 * the rule's logic to JSON, and passes both to the evaluator. When date checking is on and the
 * current time is outside the rule's validity window, the rule counts as passed without being
 * evaluated. Errors come back as a false result carrying the collected exception messages, and the
 * string overload reduces the outcome to a bool.
 */
using DGC.Contract;
using DGC.Contract.Model;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DGC.Client.Services
{
    public class DGCRuleValidator : IDGCRuleValidator
    {
        private readonly ICertLogicEvaluator _certLogicEvaluator;
        private readonly IDGCDataProvider _dgcDataProvider;

        public DGCRuleValidator(ICertLogicEvaluator certLogicEvaluator, IDGCDataProvider dgcDataProvider)
        {
            _certLogicEvaluator = certLogicEvaluator;
            _dgcDataProvider = dgcDataProvider;
        }

        public async Task<(bool success, string message)> ValidateRuleAsync(DGCJson dgc, DGCBusinessRule rule, string destinationCountry, bool checkDateValidity = true)
        {
            // With checkDateValidity false the rule is always evaluated; otherwise only when UTC
            // now lies within ValidFrom and ValidTo, both bounds inclusive.
            if (!checkDateValidity || (DateTime.UtcNow >= rule.ValidFrom && DateTime.UtcNow <= rule.ValidTo))
            {
                try
                {
                    var dataObj = new DGCJsonForRuleValidation
                    {
                        External = dgc.RuleValidationData,
                        Payload = dgc
                    };
                    // The logic sees the destination country as the external country code.
                    dataObj.External.CountryCode = destinationCountry;
                    var valuesets = await _dgcDataProvider.GetValueSetsAsync();
                    if (valuesets != null)
                    {
                        // Only each value set's keys are passed, so a set "x" with keys a and b
                        // becomes ["a","b"]; a repeated ValueSetId overwrites the earlier entry,
                        // and a null result leaves ValueSets untouched.
                        dataObj.External.ValueSets = new System.Collections.Generic.Dictionary<string, string[]>();
                        foreach (var val in valuesets)
                        {
                            dataObj.External.ValueSets[val.ValueSetId] = val.ValueSetValues.Keys.ToArray();
                        }
                    }
                    // Item1 of the evaluator's tuple is the pass flag and Item2 its message.
                    var resultTuple = await _certLogicEvaluator.EvaluateCertLogicExpressionOnDataAsync(JsonConvert.SerializeObject(rule.Logic), JsonConvert.SerializeObject(dataObj));
                    return (resultTuple.Item1, resultTuple.Item2);
                }
                catch (AggregateException exception)
                {
                    // Joins the outer message with each inner message using ";" and adds any
                    // nested message in brackets, for example "A;B(C);D".
                    string error = exception.Message;
                    foreach (var innerException in exception.InnerExceptions)
                    {
                        error += ";" + innerException.Message;
                        if (innerException.InnerException != null)
                        {
                            error += $"({innerException.InnerException.Message})";
                        }
                    }
                    return (false, error);
                }
                catch (Exception ex)
                {
                    var error = ex.Message;
                    if (ex.InnerException != null)
                        error += ";" + ex.InnerException.Message;
                    return (false, error);
                }
            }
            else
            {
                // A rule outside its validity window counts as passed, with a null message.
                return (true, null);
            }
        }

        public async Task<bool> ValidateRuleAsync(string dgcJson, string rule, string destinationCountry, bool checkDateValidity = true)
        {
            try
            {
                // Deserialization failures are caught below as well, so malformed JSON yields
                // false and the message is dropped.
                var res = await ValidateRuleAsync(JsonConvert.DeserializeObject<DGCJson>(dgcJson), JsonConvert.DeserializeObject<DGCBusinessRule>(rule), destinationCountry, checkDateValidity);
                return res.success;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
