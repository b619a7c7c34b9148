/*
 * Defines the shared contract for certificate-checking code: JSON models read and written with
 * Newtonsoft.Json, settings models, result types, enums and service interfaces. Scanned text
 * enters as a QRCode, which is built only for strings with the expected prefix. The decoded
 * payload is deserialized into DGCJson, and UserDGCWrapper chooses a DGCType from whichever of its
 * r, t or v sections is filled. Rule checks produce RuleCheckResult items, RulesValidationResult
 * folds them into one pass flag, and ValidationResult combines that flag with verification and
 * validation statuses. Only the date extensions and a few small helpers hold logic; the rest is
 * data shape and interface declarations.
 */
using System.Linq;

namespace DGC.Contract
{
    /// <summary>
    /// Formats a date as two-digit day, two-digit month and four-digit year. The slashes are
    /// quoted, so they stay literal '/' even under cultures whose date separator is different.
    /// </summary>
    public static class DateTimeExtension
    {
        public static string ToDGCString(this System.DateTime dt) => dt.ToString("dd'/'MM'/'yyyy");
        /// <summary>
        /// The offset overload formats the calendar date as it reads at the value's own offset; it
        /// is not converted to UTC first.
        /// </summary>
        public static string ToDGCString(this System.DateTimeOffset dt) => dt.ToString("dd'/'MM'/'yyyy");
    }
}
namespace DGC.Contract.Settings.Model
{
    public class AppCenterConfiguration
    {
        public AppCenterConfiguration() { }
        public string Secret { get; set; }
    }
    public class ApplicationInsightsConfiguration
    {
        public ApplicationInsightsConfiguration() { }
        public string InstrumentationKey { get; set; }
    }
    public class ConfigurationInfo
    {
        public ConfigurationInfo() { }
        /// <summary>
        /// Left unset, Environment is None, the enum's zero value.
        /// </summary>
        public DGC.Contract.Environment Environment { get; set; }
    }
    public class DGCGatewayConfiguration
    {
        public DGCGatewayConfiguration() { }
        public string BaseAddress { get; set; }
        /// <summary>
        /// Headers is null unless the configuration supplies it, so readers check before iterating.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> Headers { get; set; }
        public string DefaultCountry { get; set; }
        /// <summary>
        /// An unset interval reads as 0.
        /// </summary>
        public int RefreshIntervalHours { get; set; }
    }
}
namespace DGC.Contract.Model
{
    /// <summary>
    /// Rule record whose JSON keys match the PascalCase property names exactly, unlike the short
    /// lowercase keys used by the payload models.
    /// </summary>
    public class DGCBusinessRule
    {
        public DGCBusinessRule() { }
        [Newtonsoft.Json.JsonPropertyAttribute("AffectedFields")]
        public string[] AffectedFields { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("CertificateType")]
        public string CertificateType { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("Description")]
        public DGC.Contract.Model.DGCBusinessRuleDescription[] Description { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("Engine")]
        public string Engine { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("EngineVersion")]
        public string EngineVersion { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("Identifier")]
        public string Identifier { get; set; }
        /// <summary>
        /// Typed as object, so Newtonsoft.Json fills it with a JToken tree that can be handed on or
        /// reserialized without a fixed schema.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Logic")]
        public object Logic { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("SchemaVersion")]
        public string SchemaVersion { get; set; }
        /// <summary>
        /// When ValidFrom or ValidTo is missing from the JSON, it keeps DateTimeOffset.MinValue.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("ValidFrom")]
        public System.DateTimeOffset ValidFrom { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("ValidTo")]
        public System.DateTimeOffset ValidTo { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("Version")]
        public string Version { get; set; }
    }
    public class DGCBusinessRuleDescription
    {
        public DGCBusinessRuleDescription() { }
        [Newtonsoft.Json.JsonPropertyAttribute("desc")]
        public string Description { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("lang")]
        public string Language { get; set; }
    }
    /// <summary>
    /// Certificate payload model: "dob", "nam" and "ver" plus at most one kind of section array in
    /// r, t or v. RuleValidationData sits beside it without being part of its JSON.
    /// </summary>
    public class DGCJson
    {
        public DGCJson() { }
        [Newtonsoft.Json.JsonPropertyAttribute("dob")]
        public string Dob { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("nam")]
        public DGC.Contract.Model.Nam Nam { get; set; }
        /// <summary>
        /// JsonIgnore keeps rule-validation inputs out of this object's own JSON, both when reading
        /// and when writing a payload. They can travel beside it as External in
        /// DGCJsonForRuleValidation.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DGC.Contract.Model.DGCJsonExternalData RuleValidationData { get; set; }
        /// <summary>
        /// With NullValueHandling.Ignore a null section is left out when serializing, so a payload
        /// holding only one section type writes only that key.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("r", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public DGC.Contract.Model.SectionR[] R { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("t", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public DGC.Contract.Model.SectionT[] T { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("v", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public DGC.Contract.Model.SectionV[] V { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("ver")]
        public string Ver { get; set; }
        /// <summary>
        /// As with JsonConvert generally, the JSON text null yields a null result, and malformed
        /// text throws a Newtonsoft.Json exception instead of returning null.
        /// </summary>
        public static DGC.Contract.Model.DGCJson FromJson(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<DGCJson>(json);
        }
        /// <summary>
        /// Reads Dob as year, month and day separated by '-'. It returns false only when every
        /// piece is empty or the first piece is not an integer. A year alone leaves month and day
        /// null, and year plus month leaves day null. An unparsable month still returns true, with
        /// just the year set.
        /// </summary>
        public bool DobParse(out int? year, out int? month, out int? day)
        {
            year = month = day = null;
            // StringSplitOptions.None keeps empty pieces, so parts keeps each value at its
            // position, while nonEmptyParts is used only for counting.
            string[] parts = Dob.Split('-', System.StringSplitOptions.None);
            var nonEmptyParts = parts.Select(x => x.Trim()).Where(x => !string.IsNullOrEmpty(x)).ToList();
            if (nonEmptyParts.Count == 0)
                return false;

            // Values are read from parts by position. int.TryParse's default style accepts
            // whitespace around the number.
            if (!int.TryParse(parts[0], out int value))
                return false;
            year = value;

            if (nonEmptyParts.Count > 1)
            {
                // A month that does not parse returns true here, so the day is never read even if
                // present.
                if (!int.TryParse(parts[1], out value))
                    return true;
                month = value;
            }

            // A day that fails to parse is left null without affecting the result.
            if (nonEmptyParts.Count > 2 && int.TryParse(parts[2], out value))
                day = value;

            return true;
        }
    }
    /// <summary>
    /// Context data for rule evaluation, kept apart from the payload. Its JSON keys are the
    /// camelCase names shown.
    /// </summary>
    public class DGCJsonExternalData
    {
        public DGCJsonExternalData()
        {
            // The clock defaults to the moment of construction in UTC. A "validationClock" value
            // in deserialized JSON replaces it.
            ValidationClock = System.DateTimeOffset.UtcNow;
        }
        [Newtonsoft.Json.JsonPropertyAttribute("countryCode")]
        public string CountryCode { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("exp")]
        public System.DateTimeOffset ExpirationDate { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("expected")]
        public bool Expected { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("iat")]
        public System.DateTimeOffset IssuingDate { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("validationClock")]
        public System.DateTimeOffset ValidationClock { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("valueSets")]
        public System.Collections.Generic.Dictionary<string, string[]> ValueSets { get; set; }
    }
    /// <summary>
    /// Pairs the external data and the payload under the keys "external" and "payload" in one JSON
    /// document.
    /// </summary>
    public class DGCJsonForRuleValidation
    {
        public DGCJsonForRuleValidation() { }
        [Newtonsoft.Json.JsonPropertyAttribute("external")]
        public DGC.Contract.Model.DGCJsonExternalData External { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("payload")]
        public DGC.Contract.Model.DGCJson Payload { get; set; }
    }
    public class Nam
    {
        public Nam() { }
        [Newtonsoft.Json.JsonPropertyAttribute("fn")]
        public string Fn { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("fnt")]
        public string Fnt { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("gn")]
        public string Gn { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("gnt")]
        public string Gnt { get; set; }
    }
    public class ProblemReport
    {
        public ProblemReport() { }
        [Newtonsoft.Json.JsonPropertyAttribute("code")]
        public string Code { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("details")]
        public string Details { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("problem")]
        public string Problem { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("sendValue")]
        public string SendValue { get; set; }
    }
    /// <summary>
    /// The constructor is private, so Create is the only way to build an instance. Every QRCode
    /// therefore carries the prefix checked by IsValid, and the Substring call in the constructor
    /// always has four characters to skip.
    /// </summary>
    public class QRCode
    {
        private QRCode(string qrCode)
        {
            FullCode = qrCode;
            // Drops the four-character prefix, leaving the encoded body in Data while FullCode
            // keeps the scanned text unchanged.
            Data = qrCode.Substring(4);
        }
        public string Data { get; }
        public string FullCode { get; }
        /// <summary>
        /// Returns null rather than throwing when the prefix is missing, so callers test the
        /// result.
        /// </summary>
        public static DGC.Contract.Model.QRCode Create(string qrCode)
        {
            if (!IsValid(qrCode))
                return null;
            return new QRCode(qrCode);
        }
        public static bool IsValid(string qrCode)
        {
            // The comparison is case-sensitive, so a lowercase prefix is rejected.
            return qrCode.StartsWith("HC1:");
        }
    }
    public class RuleCheckResult
    {
        /// <summary>
        /// Immutable record of one rule check. FailReason stays null unless a reason is passed.
        /// </summary>
        public RuleCheckResult(bool isPassed, string name, DGC.Contract.Model.DGCBusinessRule rule, string failReason = null)
        {
            IsPassed = isPassed;
            Name = name;
            Rule = rule;
            FailReason = failReason;
        }
        public string FailReason { get; }
        public bool IsPassed { get; }
        public string Name { get; }
        public DGC.Contract.Model.DGCBusinessRule Rule { get; }
    }
    public class RulesValidationResult
    {
        public RulesValidationResult(System.Collections.Generic.IEnumerable<DGC.Contract.Model.RuleCheckResult> checkedRules)
        {
            // An empty sequence counts as failed, not vacuously passed. Otherwise the result
            // passes only if no element has IsPassed false; three results with one failure give
            // false.
            IsPassed = checkedRules.Any() && checkedRules.FirstOrDefault(x => !x.IsPassed) == null;
            // The sequence is stored as given, so a lazy query is enumerated again by every
            // reader, just as Any and FirstOrDefault above each enumerate it.
            CheckedRules = checkedRules;
        }
        public System.Collections.Generic.IEnumerable<DGC.Contract.Model.RuleCheckResult> CheckedRules { get; }
        public bool IsPassed { get; }
    }
    public class SchemaValidationResult
    {
        public SchemaValidationResult() { }
        public string Message { get; set; }
        public bool Success { get; set; }
    }
    /// <summary>
    /// Df, Du and Fr are non-nullable, so keys missing from the JSON read as
    /// DateTimeOffset.MinValue.
    /// </summary>
    public class SectionR
    {
        public SectionR() { }
        [Newtonsoft.Json.JsonPropertyAttribute("ci")]
        public string Ci { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("co")]
        public string Co { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("df")]
        public System.DateTimeOffset Df { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("du")]
        public System.DateTimeOffset Du { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("fr")]
        public System.DateTimeOffset Fr { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("is")]
        public string Is { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("tg")]
        public string Tg { get; set; }
    }
    public class SectionT
    {
        public SectionT() { }
        [Newtonsoft.Json.JsonPropertyAttribute("ci")]
        public string Ci { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("co")]
        public string Co { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("dr", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? Dr { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("is")]
        public string Is { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("ma", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Ma { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("nm", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Nm { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("sc")]
        public System.DateTimeOffset Sc { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("tc")]
        public string Tc { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("tg")]
        public string Tg { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("tr")]
        public string Tr { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("tt")]
        public string Tt { get; set; }
    }
    public class SectionV
    {
        public SectionV() { }
        [Newtonsoft.Json.JsonPropertyAttribute("ci")]
        public string Ci { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("co")]
        public string Co { get; set; }
        /// <summary>
        /// Dn and Sd are plain ints, so missing keys read as 0.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("dn")]
        public int Dn { get; set; }
        /// <summary>
        /// Dt is a DateTime, unlike the DateTimeOffset fields in the other sections, so its Kind
        /// follows how Newtonsoft.Json parses the incoming string.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("dt")]
        public System.DateTime Dt { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("is")]
        public string Is { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("ma")]
        public string Ma { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("mp")]
        public string Mp { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("sd")]
        public int Sd { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("tg")]
        public string Tg { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("vp")]
        public string Vp { get; set; }
    }
    /// <summary>
    /// The debugger shows country and type with a separator, while ToString below joins them
    /// without one.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Country} : {CertificateType}")]
    public class TrustList
    {
        public TrustList() { }
        /// <summary>
        /// StringEnumConverter reads and writes the enum member name, so renaming a CertificateType
        /// member changes the accepted JSON.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("certificateType")]
        [Newtonsoft.Json.JsonConverterAttribute(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public DGC.Contract.Model.CertificateType CertificateType { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("country")]
        public string Country { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("kid")]
        public string Kid { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("rawData")]
        public string RawData { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("signature")]
        public string Signature { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("thumbprint")]
        public string Thumbprint { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("timestamp")]
        public System.DateTimeOffset Timestamp { get; set; }
        public byte[] GetRawDataAsByteArray()
        {
            // Both getters decode base64 on each call. Text that is not valid base64 throws
            // FormatException, and a null string throws ArgumentNullException.
            return System.Convert.FromBase64String(RawData);
        }
        public byte[] GetSignatureAsByteArray()
        {
            return System.Convert.FromBase64String(Signature);
        }
        public override string ToString()
        {
            // Joins the two values directly: country "AB" with type DSC gives "ABDSC".
            return Country + CertificateType.ToString();
        }
    }
    public class TrustListSignatureTestResult
    {
        /// <summary>
        /// Immutable outcome for one trust list entry. InvalidMessage stays null unless given.
        /// </summary>
        public TrustListSignatureTestResult(bool isValid, DGC.Contract.Model.TrustList certificate, string invalidMessage = null)
        {
            IsValid = isValid;
            Certificate = certificate;
            InvalidMessage = invalidMessage;
        }
        public DGC.Contract.Model.TrustList Certificate { get; }
        public string InvalidMessage { get; }
        public bool IsValid { get; }
    }
    public class UserDGCStorage
    {
        /// <summary>
        /// Starts as an empty string, so QRString is non-null on a new instance. QRHash stays 0
        /// until QRString is assigned, because only the setter computes it.
        /// </summary>
        private string _qrString = "";
        public UserDGCStorage() { }
        /// <summary>
        /// Assigning through the QRString property also computes QRHash.
        /// </summary>
        public UserDGCStorage(System.DateTime dateAdded, string qRString)
        {
            DateAdded = dateAdded;
            QRString = qRString;
        }
        public System.DateTime DateAdded { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public System.DateTime DateAddedLocal => DateAdded.ToLocalTime();
        public string QRString
        {
            get { return _qrString; }
            set
            {
                _qrString = value;
                // The hash is recomputed on every assignment, including during deserialization,
                // and a null string maps to -1. QRHash itself is never written to JSON.
                QRHash = _qrString?.GetHashCode() ?? -1;
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public int QRHash { get; private set; }
    }
    public class UserDGCWrapper
    {
        /// <summary>
        /// Picks the type in order Recovery, Test, Vaccine: a non-null first r element wins even if
        /// t or v are also filled. If none of the three has a non-null first element, construction
        /// throws NullReferenceException.
        /// </summary>
        public UserDGCWrapper(DGC.Contract.Model.UserDGCStorage src, DGC.Contract.Model.DGCJson dgc)
        {
            Source = src;
            DGC = dgc;
            // Vaccine is the starting value and stands when only v has an entry.
            DGCType = DGCType.Vaccine;
            if (dgc.R?.FirstOrDefault() != null)
                DGCType = DGCType.Recovery;
            else if (dgc.T?.FirstOrDefault() != null)
                DGCType = DGCType.Test;
            else if (dgc.V?.FirstOrDefault() == null)
                throw new System.NullReferenceException("DGC doesn't contain section");
        }
        public DGC.Contract.Model.DGCJson DGC { get; }
        public DGC.Contract.Model.DGCType DGCType { get; }
        public DGC.Contract.Model.UserDGCStorage Source { get; }
    }
    public class ValidationResult
    {
        public ValidationResult(DGC.Contract.Model.VerificationStatus verificationStatus, DGC.Contract.Model.ValidationStatus validationStatus, DGC.Contract.Model.RulesValidationResult ruleResult = null, string errorMessage = null)
        {
            // The two flags are derived once here but have public setters, so assigning them later
            // changes Success without changing the stored statuses.
            VerificationSuccess = verificationStatus == VerificationStatus.Success;
            ValidationSuccess = validationStatus == ValidationStatus.Success;
            VerificationStatus = verificationStatus;
            ValidationStatus = validationStatus;
            RulesResults = ruleResult;
            // A null message is stored as an empty string, so ErrorMessage is never null.
            ErrorMessage = errorMessage ?? "";
        }
        public bool Success => VerificationSuccess && ValidationSuccess;
        public bool VerificationSuccess { get; set; }
        public bool ValidationSuccess { get; set; }
        public DGC.Contract.Model.VerificationStatus VerificationStatus { get; }
        public DGC.Contract.Model.ValidationStatus ValidationStatus { get; }
        public DGC.Contract.Model.RulesValidationResult RulesResults { get; }
        public string ErrorMessage { get; }
    }
    /// <summary>
    /// Rule entry with a validity window. Cms is kept as a string and is not decoded here.
    /// </summary>
    public class ValidationRule
    {
        public ValidationRule() { }
        [Newtonsoft.Json.JsonPropertyAttribute("cms")]
        public string Cms { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("validFrom")]
        public System.DateTimeOffset ValidFrom { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("validTo")]
        public System.DateTimeOffset ValidTo { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("version")]
        public string Version { get; set; }
    }
    public class ValueSet
    {
        public ValueSet() { }
        [Newtonsoft.Json.JsonPropertyAttribute("valueSetDate")]
        public System.DateTimeOffset ValueSetDate { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("valueSetId")]
        public string ValueSetId { get; set; }
        /// <summary>
        /// Maps value codes to their entries. It is null when the JSON has no "valueSetValues".
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("valueSetValues")]
        public System.Collections.Generic.Dictionary<string, DGC.Contract.Model.ValueSetValue> ValueSetValues { get; set; }
    }
    public class ValueSetValue
    {
        public ValueSetValue() { }
        [Newtonsoft.Json.JsonPropertyAttribute("active")]
        public bool Active { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("display")]
        public string Display { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("lang")]
        public string Lang { get; set; }
        /// <summary>
        /// Newtonsoft.Json builds the Uri from a JSON string.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("system")]
        public System.Uri System { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("version")]
        public string Version { get; set; }
    }
}
namespace DGC.Contract
{
    /// <summary>
    /// None is the zero value, so an unset Environment reads as None.
    /// </summary>
    public enum Environment
    {
        None = 0,
        Local = 1,
        Development = 2,
        Test = 3,
        UAT = 4,
        Demo = 5,
        Staging = 6,
        Production = 7,
    }
    public interface ICertLogicEvaluator
    {
        System.Threading.Tasks.Task InitializeAsync();
        /// <summary>
        /// Returns a success flag with a message rather than throwing, so callers check the flag.
        /// </summary>
        System.Threading.Tasks.Task<(bool isSuccess, string message)> EvaluateCertLogicExpressionOnDataAsync(string certLogic, string jsonData);
    }
    public interface IDCCSchemaValidator
    {
        DGC.Contract.Model.SchemaValidationResult Validate(string dccJsonString);
    }
    public interface IDGCDataProvider
    {
        System.DateTime DataTimestampUtc { get; }
        System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetOnboardedCountriesAsync();
        System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetValueSetIdsAsync();
        System.Threading.Tasks.Task<System.Collections.Generic.List<DGC.Contract.Model.ValueSet>> GetValueSetsAsync();
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<DGC.Contract.Model.ValidationRule>>> GetValidationRulesForCountryAsync(string country);
        System.Threading.Tasks.Task<System.Collections.Generic.List<DGC.Contract.Model.TrustList>> GetTrustListsForCountryAsync(string country);
        /// <summary>
        /// IsRefreshRequired and RefreshData take an optional country, defaulting to null.
        /// </summary>
        bool IsRefreshRequired(string country = null);
        System.Threading.Tasks.Task RefreshData(bool force = false, string country = null, System.Threading.CancellationToken cancelToken = default(System.Threading.CancellationToken));
    }
    public interface IDGCRuleValidator
    {
        /// <summary>
        /// The typed overload returns a message with its flag; the string overload below returns
        /// only the flag.
        /// </summary>
        System.Threading.Tasks.Task<(bool success, string message)> ValidateRuleAsync(DGC.Contract.Model.DGCJson dgc, DGC.Contract.Model.DGCBusinessRule rule, string destinationCountry, bool checkDateValidity = true);
        System.Threading.Tasks.Task<bool> ValidateRuleAsync(string dgcJson, string ruleJson, string destinationCountry, bool checkDateValidity = true);
    }
    public interface IDGCValidation
    {
        DGC.Contract.Model.DGCJson GetContent(DGC.Contract.Model.QRCode code);
        DGC.Contract.Model.VerificationStatus IsDGC(DGC.Contract.Model.QRCode qr);
        /// <summary>
        /// Callers that pass no country get "RS".
        /// </summary>
        System.Threading.Tasks.Task<DGC.Contract.Model.ValidationResult> VerifyAndValidateAsync(DGC.Contract.Model.QRCode code, string country = "RS");
        string ExtractToJSON(DGC.Contract.Model.QRCode code);
        System.Collections.Generic.IEnumerable<DGC.Contract.Model.TrustListSignatureTestResult> IsTrustListSignatureValid(DGC.Contract.Model.TrustList[] countryCertificates);
    }
    public interface IUserDGCStorageService
    {
        System.Collections.Generic.IEnumerable<DGC.Contract.Model.UserDGCWrapper> AllSavedUserDGC { get; }
        void AddUserDGC(DGC.Contract.Model.UserDGCStorage dgc);
        void RemoveDGC(DGC.Contract.Model.UserDGCStorage dgc);
        bool CheckExists(DGC.Contract.Model.UserDGCStorage dgc);
    }
}
namespace DGC.Contract.Model
{
    /// <summary>
    /// Member numbers matter only where the value is stored or sent as a number. TrustList reads
    /// and writes the names.
    /// </summary>
    public enum CertificateType
    {
        AUTHENTICATION = 0,
        UPLOAD = 1,
        CSCA = 2,
        DSC = 3,
        DCC = 4,
        Recovery = 5,
        Test = 6,
        DS = 7,
        BACKEND = 8,
        NONE = 9,
    }
    public enum DGCType
    {
        Vaccine = 0,
        Test = 1,
        Recovery = 2,
    }
    /// <summary>
    /// Success is the zero value, so default(ValidationStatus) reads as Success.
    /// </summary>
    public enum ValidationStatus
    {
        Success = 0,
        Other = 1,
        NotPerformed = 2,
    }
    /// <summary>
    /// Success is also zero here, so an unassigned VerificationStatus reads as Success and
    /// ValidationResult sets VerificationSuccess true for it.
    /// </summary>
    public enum VerificationStatus
    {
        Success = 0,
        InvalidSignature = 1,
        CertificateNotMatched = 2,
        CertificatesNotStored = 3,
        DGCExpired = 4,
        IsNotDGC = 5,
        DGCFormatError = 6,
        Other = 7,
    }
}
