/*
 * Exercises the certificate core on codes built by TestCertificates, covering decoding and content
 * extraction, rejection of broken codes, schema validation, JSON extraction, COSE signature
 * checks, trust-list signatures, the combined verify-and-validate flow, and a few small parsers.
 * Most tests share one DGCValidationService. That service resolves the schema validator, data
 * provider and rule validator registered by the module initializer in TestCertificates, so
 * outcomes depend on the fixed RS trust list and its single rule. Each test builds its code fresh
 * with a chosen payload, key, kid or issuer, then checks the statuses the service derives from it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DGC.Contract;
using DGC.Contract.Model;
using DGC.Services;
using DGC.Validation.Encoder;
using DGC.Validation.Exceptions;
using DGC.Validation.Models;
using DGC.Validation.Models.Results;
using DGC.Validation.Services;
using Newtonsoft.Json.Linq;
using PeterO.Cbor;
using SimpleBase;
using Xunit;
using static DGC.Tests.TestCertificates;

namespace DGC.Tests
{
    public class CertificateCoreTests
    {
        /// <summary>
        /// Shared by all tests and created when the class is first used, which is after the module
        /// initializer has set ShinyHost.ServiceProvider.
        /// </summary>
        static readonly IDGCValidation Validation = new DGCValidationService();

        [Theory]
        [InlineData("v")]
        [InlineData("t")]
        [InlineData("r")]
        public void GoodCodeGivesPayload(string section)
        {
            // The three payloads differ only in their v, t or r array. Code signs with the EC key
            // by default, so IsDGC must succeed before the content is read.
            var qr = QRCode.Create(Code(Payloads[section]));
            Assert.Equal(VerificationStatus.Success, Validation.IsDGC(qr));
            var dgc = Validation.GetContent(qr);
            // Gn and Fnt come from the nam object and Dob stays the raw string, so the Cyrillic
            // given name and the transliterated surname are checked exactly as stored.
            Assert.Equal(("Марко", "PETROVIC", "1990-05-12"), (dgc.Nam.Gn, dgc.Nam.Fnt, dgc.Dob));
            // The switch reads the Tg of the single entry in the chosen section. All three
            // payloads carry the same target code, so one expected value covers every case.
            Assert.Equal("840539006", section switch { "v" => dgc.V.Single().Tg, "t" => dgc.T.Single().Tg, _ => dgc.R.Single().Tg });
            // Code writes Expires as the exp claim in whole Unix seconds. Expires is a UTC
            // midnight, so the round trip loses nothing and exact equality holds.
            Assert.Equal(Expires, dgc.RuleValidationData.ExpirationDate.UtcDateTime);
        }

        [Theory]
        [InlineData("base45")]
        [InlineData("cose")]
        [InlineData("nam")]
        [InlineData("dn")]
        public void BrokenCodeGivesNoContent(string broken)
        {
            // Each case breaks a different layer: "~" lies outside the Base45 alphabet; "cose" is
            // well-formed Base45 and zlib but holds a plain CBOR map instead of a tagged
            // COSE_Sign1 array; "nam" is signed correctly but lacks the name object; "dn" turns
            // the dose number into a JSON string and leaves the rest of the payload unchanged.
            var qr = QRCode.Create(broken switch
            {
                "base45" => "HC1:~~~",
                "cose" => "HC1:" + Base45.Default.Encode(Zlib(CBORObject.NewMap().Add(1, "RS").EncodeToBytes())),
                "nam" => Code(NoName),
                _ => Code(Payloads["v"].Replace("'dn':2", "'dn':'2'")),
            });
            // Both entry points must reject the same codes: content is null and IsDGC reports
            // something other than Success.
            Assert.Null(Validation.GetContent(qr));
            Assert.NotEqual(VerificationStatus.Success, Validation.IsDGC(qr));
        }

        [Fact]
        public void SchemaValidatorReportsErrors()
        {
            var validator = new DCCSchemaValidator();
            // Unquote turns the single-quoted test JSON into real JSON. A valid payload yields
            // success with a null message, not an empty one.
            var valid = validator.Validate(Unquote(Payloads["v"]));
            Assert.Equal((true, null), (valid.Success, valid.Message));
            var result = validator.Validate(Unquote(NoName));
            Assert.False(result.Success);
            // The failure message must name the missing property, so any change to error
            // formatting has to keep it.
            Assert.Contains("nam", result.Message);
        }

        [Fact]
        public void ExtractToJSONGivesSections()
        {
            var json = JObject.Parse(Validation.ExtractToJSON(QRCode.Create(Code(Payloads["v"]))));
            // The section names follow the order of the COSE_Sign1 array, and s2 holds the CWT
            // claims. Its key "1" is the iss claim, which Code sets to "RS" by default.
            Assert.Equal(new[] { "s0", "s1", "s2", "s3" }, json.Properties().Select(p => p.Name));
            Assert.Equal("RS", (string)json["s2"]["1"]);
            // The -260 claim holds the health certificate under key 1, so the given name sits four
            // levels down, with CBOR integer keys turned into property names.
            Assert.Equal("Марко", (string)json["s2"]["-260"]["1"]["nam"]["gn"]);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SignatureValidatorChecksDscSignature(bool rsa)
        {
            // Decoding a freshly built code yields the protected header, the CWT content and the
            // signature as Code produced them, using ES256 or PS256 depending on the flag.
            var p = COSE_Sign1.Create(QRDecoder.Decode(QRCode.Create(Code(Payloads["v"], rsa)))).GetParameters();
            // The key data is the whole DER certificate of the matching DSC rather than a bare
            // public key, the same form the trust list carries in RawData.
            var key = new PublicKeyRaw { Data = (rsa ? RsaDsc : EcDsc).GetEncoded() };
            var validator = new COSESignatureValidator();
            Assert.True(validator.IsSignatureValid(p, key));
            var changed = (byte[])p.Content.Clone();
            // Flipping the lowest bit of the last content byte changes the signed bytes by a
            // single bit, and that alone must make the check fail.
            changed[^1] ^= 1;
            Assert.False(validator.IsSignatureValid(new COSESignatureParameters(p.ProtectedParametersArray, p.ProtectedParameters, changed, p.Signature), key));
            // COSE algorithm -8 is EdDSA. With that protected header and otherwise unchanged
            // inputs, the validator must throw a CoseException carrying InvalidSignatureAlgorithm
            // instead of returning false.
            var eddsa = CBORObject.NewMap().Add(1, -8);
            var e = Assert.Throws<CoseException>(() => validator.IsSignatureValid(new COSESignatureParameters(eddsa.EncodeToBytes(), eddsa, p.Content, p.Signature), key));
            Assert.Equal(COSEStatus.InvalidSignatureAlgorithm, e.Status);
        }

        [Fact]
        public void TrustListSignatures()
        {
            // The four real entries are followed by RogueDsc, which names CN=CSCA as issuer but is
            // signed with RogueKey. Results come back one per entry, in input order.
            var results = Validation.IsTrustListSignatureValid(TrustLists.Append(Entry(RogueDsc, CertificateType.DSC)).ToArray()).ToList();
            Assert.Equal(new[] { true, true, true, true, false }, results.Select(r => r.IsValid));
            // Only the rogue entry fails, with the message for a DSC that neither its own key nor
            // the CSCA key verifies.
            Assert.Equal("DSC not signed by itself nor by CSCA", results.Last().InvalidMessage);
        }

        [Theory]
        [InlineData(0, VerificationStatus.Success, ValidationStatus.Success)]
        [InlineData(1, VerificationStatus.Success, ValidationStatus.NotPerformed)]
        [InlineData(2, VerificationStatus.InvalidSignature, ValidationStatus.NotPerformed)]
        [InlineData(3, VerificationStatus.CertificateNotMatched, ValidationStatus.NotPerformed)]
        [InlineData(4, VerificationStatus.CertificatesNotStored, ValidationStatus.NotPerformed)]
        public async Task VerifyAndValidate(int @case, VerificationStatus verification, ValidationStatus validation)
        {
            // Case 0 is the baseline. Case 1 swaps in a test payload so only the rule fails. Case
            // 2 keeps EcDsc's kid but signs with RogueKey. Case 3 uses a kid that matches no
            // trust-list entry. Case 4 sets iss to "XX", for which FakeDataProvider's country
            // filter returns no trust lists.
            var code = @case switch
            {
                0 => Code(Payloads["v"]),
                1 => Code(Payloads["t"], rsa: true), // the rule wants a vaccination
                2 => Code(Payloads["v"], key: RogueKey.Private),
                3 => Code(Payloads["v"], kid: new byte[] { 1, 2, 3 }),
                _ => Code(Payloads["v"], iss: "XX"),
            };
            var result = await Validation.VerifyAndValidateAsync(QRCode.Create(code));
            Assert.Equal((verification, validation), (result.VerificationStatus, result.ValidationStatus));
            // In the two cases whose signature verifies, exactly one rule, VR-RS-0001, is checked,
            // and it passes only for the vaccination payload.
            if (@case < 2)
                Assert.Equal((@case == 0, "VR-RS-0001"), (result.RulesResults.CheckedRules.Single().IsPassed, result.RulesResults.CheckedRules.Single().Name));
        }

        [Theory]
        [InlineData("1990-05-12", true, 1990, 5, 12)]
        [InlineData("1990", true, 1990, null, null)]
        [InlineData("1990-XX-12", true, 1990, null, null)]
        [InlineData("1990-05-XX", true, 1990, 5, null)]
        [InlineData(" - ", false, null, null, null)]
        [InlineData("XX-05", false, null, null, null)]
        public void DobParse(string dob, bool ok, int? year, int? month, int? day)
        {
            // DobParse returns true exactly when a year is read, and gives year, month and day
            // separately, each null when not read.
            Assert.Equal(ok, new DGCJson { Dob = dob }.DobParse(out var y, out var m, out var d));
            // A part is kept only if every part before it was read. So "1990-XX-12" keeps just the
            // year even though the day is readable, while "1990-05-XX" keeps year and month.
            Assert.Equal((year, month, day), (y, m, d));
        }

        [Theory]
        [InlineData("HC1:ABC", true)]
        [InlineData("hc1:ABC", false)]
        [InlineData("ABC", false)]
        public void QRCodeNeedsPrefix(string text, bool valid)
        {
            // The "HC1:" prefix is matched case-sensitively. Create returns the text after it as
            // Data, or null when the prefix is missing.
            Assert.Equal(valid, QRCode.IsValid(text));
            Assert.Equal(valid ? "ABC" : null, QRCode.Create(text)?.Data);
        }

        [Theory]
        [InlineData("v", DGCType.Vaccine)]
        [InlineData("t", DGCType.Test)]
        [InlineData("r", DGCType.Recovery)]
        [InlineData("vtr", DGCType.Recovery)]
        [InlineData("vt", DGCType.Test)]
        [InlineData("", null)]
        public void WrapperPicksSection(string sections, DGCType? type)
        {
            // Only the sections named in the string get one empty entry each; the others stay
            // null.
            var dgc = new DGCJson
            {
                V = sections.Contains('v') ? new[] { new SectionV() } : null,
                T = sections.Contains('t') ? new[] { new SectionT() } : null,
                R = sections.Contains('r') ? new[] { new SectionR() } : null,
            };
            // With several sections set, the type follows recovery, then test, then vaccine: "vtr"
            // gives Recovery and "vt" gives Test. With no section, the constructor throws
            // NullReferenceException.
            if (type == null)
                Assert.Throws<NullReferenceException>(() => new UserDGCWrapper(new UserDGCStorage(), dgc));
            else
                Assert.Equal(type, new UserDGCWrapper(new UserDGCStorage(), dgc).DGCType);
        }

        [Theory]
        [InlineData(1, 2, -1)]
        [InlineData(-1, 1, 0)]
        [InlineData(-2, -1, 1)]
        public void TimeInRange(int fromDays, int toDays, int expected)
        {
            var now = DateTimeOffset.UtcNow;
            // The result is -1 when now lies before the range (it starts tomorrow), 0 inside it
            // (yesterday to tomorrow), and 1 after it (it ended yesterday).
            Assert.Equal(expected, ValidationRuleExtractService.IsCurrentTimeInRange(now.AddDays(fromDays), now.AddDays(toDays), now));
        }
    }
}
