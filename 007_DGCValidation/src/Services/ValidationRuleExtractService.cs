/*
 * Turns signed validation rules into business rules and records a status for each one.
 * ExtractRules flattens the per-name rule lists, then filters them by their outer validity window.
 * It unwraps each CMS envelope, checks its signature with VerifyRule against the validation
 * country's UPLOAD and CSCA certificates, parses the JSON payload and checks the inner rule's
 * window. Failed rules stay in the returned list with their failure status instead of being
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Linq;
using System.Linq.Expressions;

using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;

using Newtonsoft.Json;

using DGC.Contract.Model;


namespace DGC.Validation.Services
{
    /// <summary>
    /// One entry per source rule: Name is the dictionary key, Index the position in that key's
    /// list, and Rule is set only once the JSON has parsed.
    /// </summary>
    class ExtractedRuleResult
    {
        public string Name { get; set; }
        public int Index { get; set; }
        public RuleExtractionStatus Status { get; set; }
        public DGCBusinessRule Rule { get; set; }
        public ValidationRule SourceRule { get; set; }

        public ExtractedRuleResult(string name) => Name = name;
    }


    class ValidationRuleExtractService
    {
        /// <summary>
        /// The returned list follows dictionary order and, within each key, list order; names with
        /// a null or empty list contribute nothing.
        /// </summary>
        internal static async Task<List<ExtractedRuleResult>> ExtractRules(string validationCountry, Dictionary<string, List<ValidationRule>> countryRules)
        {
            var result = new List<ExtractedRuleResult>();

            foreach (var pair in countryRules)
            {
                var name = pair.Key;

                if (pair.Value == null || !pair.Value.Any()) continue;

                for (int i = 0; i < pair.Value.Count; i++)
                {
                    result.Add(new ExtractedRuleResult(name) { Index = i, SourceRule = pair.Value[i] });
                }
            }

            for (int i = 0; i < result.Count; i++)
            {
                var rule = result[i].SourceRule;
                var res = result[i];

                // Checks the wrapper rule's dates first so expired or future rules skip the CMS
                // and signature work; inside the window the status is left as it was.
                switch (IsCurrentTimeInRange(rule.ValidFrom, rule.ValidTo))
                {
                    case -1:
                        res.Status = RuleExtractionStatus.RuleNotYetEffective;
                        break;
                    case 1:
                        res.Status = RuleExtractionStatus.RuleExpired;
                        break;
                    default:
                        break;
                }


                // Only entries still at Success go on to the CMS step.
                if (res.Status != RuleExtractionStatus.Success) continue;

                string ruleJson;
                
                // 1. Extract "Validation Rule" from CMS
                try
                {
                    var cmsContent = rule.Cms;
                    var bytes = Convert.FromBase64String(cmsContent);

                    // The signed content is read before the signature check, but ruleJson is used
                    // only after VerifyRule has passed.
                    var cms = new CmsSignedData(bytes);
                    var signedContent = cms.SignedContent;
                    var content = signedContent.GetContent() as byte[];
                    ruleJson = Encoding.UTF8.GetString(content);

                    if (!await VerifyRule(cms, validationCountry))
                    {
                        res.Status = RuleExtractionStatus.InvalidSignature;
                        continue;
                    }
                }
                catch (Exception e)
                {
                    // Bad Base64, unparseable CMS or missing byte content all end as InvalidCMS.
                    Console.WriteLine($"Error extracting ValidationRule \"{res.Name}\"" + e.Message);
                    res.Status = RuleExtractionStatus.InvalidCMS;
                    continue;
                }

                // 2. Extract "DGC Business Rule" from "Validation Rule"
                DGCBusinessRule dgcRule;
                try
                {
                    // Null JSON values are ignored instead of overwriting defaults, and a payload
                    // that is the JSON literal null deserializes to null and is treated as
                    // invalid.
                    var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
                    dgcRule = JsonConvert.DeserializeObject<DGCBusinessRule>(ruleJson, settings);
                    if (dgcRule == null) throw new JsonException("JSON: DGCBusiness rule deserialized to null.");
                }
                catch (Exception e)
                {
                    Console.WriteLine($"Invalid ValidationRule JSON \"{res.Name}\"");
                    res.Status = RuleExtractionStatus.InvalidJSON;
                    continue;
                }

                // 3. Check ValidTo & ValidFrom
                res.Rule = dgcRule;

                // The business rule's own dates decide the final status, so a rule that passed the
                // wrapper window can still end as not yet effective or expired; Rule stays set in
                // those cases.
                switch (IsCurrentTimeInRange(dgcRule.ValidFrom, dgcRule.ValidTo))
                {
                    case -1:
                        res.Status = RuleExtractionStatus.RuleNotYetEffective;
                        break;
                    case 1:
                        res.Status = RuleExtractionStatus.RuleExpired;
                        break;
                    default:
                        res.Status = RuleExtractionStatus.Success;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns -1 before the range, 1 after it and 0 inside, with both ends inclusive. For a
        /// range from 10:00 to 12:00 UTC, 09:59 gives -1, 12:00 gives 0 and 12:01 gives 1. time
        /// defaults to the current UTC instant.
        /// </summary>
        public static int IsCurrentTimeInRange(DateTimeOffset startRange, DateTimeOffset endRange, DateTimeOffset? time = default)
        {
            int result = 0;

            var now = (time ?? DateTimeOffset.UtcNow);

            now = now.ToUniversalTime();
            endRange = endRange.ToUniversalTime();
            startRange = startRange.ToUniversalTime();

            if (now < startRange) result = -1;
            else if (endRange < now) result = 1;
            else result = 0;
            return result;
        }



        /// <summary>
        /// Accepts the CMS when three things hold for some signer's certificate from the embedded
        /// store: its serial number matches one of the country's UPLOAD certificates, the signer's
        /// signature verifies under its key, and one of the country's CSCA certificates signed it.
        /// Any exception gives false.
        /// </summary>
        static async Task<bool> VerifyRule(CmsSignedData data, string country)
        {
            try
            {
                IX509Store store = data.GetCertificates("COLLECTION");
                var signers = data.GetSignerInfos();
                var c = signers.GetSigners();

                var cscaRoots = await ServiceManager.CertificateManager.GetAsync(country, CertificateType.CSCA);
                var uploadRoots = await ServiceManager.CertificateManager.GetAsync(country, CertificateType.UPLOAD);
                var parser = new X509CertificateParser();
                // These Select calls are lazy, so the trust list certificates are parsed again on
                // each pass of the loops below, and a parse error throws into the catch.
                var cscaCerts = cscaRoots.Select(x => parser.ReadCertificate(x.GetRawDataAsByteArray()));
                var uploadCerts = uploadRoots.Select(x => parser.ReadCertificate(x.GetRawDataAsByteArray()));
                foreach (SignerInformation signer in c)
                {
                    var certCollection = store.GetMatches((Org.BouncyCastle.X509.Store.IX509Selector)signer.SignerID);
                    foreach (var certIt in certCollection)
                    {
                        X509Certificate cmsCert = (X509Certificate)certIt;

                        bool isUploadCertificate = false;
                        foreach (var u in uploadCerts)
                            if (cmsCert.SerialNumber.Equals(u.SerialNumber))
                            {
                                isUploadCertificate = true;
                                break;
                            }

                        // The signer's signature over the rule content must hold under the upload key.
                        if (!isUploadCertificate || !signer.Verify(cmsCert.GetPublicKey())) continue;

                        foreach (var csca in cscaCerts)
                        {
                            var valid = CertificateValidationService.IsSignedBy(cmsCert, csca);
                            if (valid) return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            return false;
        }
    }
}
