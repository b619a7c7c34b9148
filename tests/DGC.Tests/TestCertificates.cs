// Test certificates made here (EC P-256 and RSA keys, a CSCA, DSCs it signs, a CMS-signed rule),
// codes built as the apps receive them, and the services the core resolves through ShinyHost.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DGC.Contract;
using DGC.Contract.Model;
using DGC.Services;
using Microsoft.Extensions.DependencyInjection;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using PeterO.Cbor;
using Shiny;
using SimpleBase;

namespace DGC.Tests
{
    /// <summary>
    /// Static fields initialize in textual order, so Random exists before any key is generated and
    /// each certificate is built from keys created just above it.
    /// </summary>
    static class TestCertificates
    {
        static readonly SecureRandom Random = new SecureRandom();
        /// <summary>
        /// Counter shared by every Cert call, so Csca, EcDsc, RsaDsc and RogueDsc get serials 1 to
        /// 4 in declaration order.
        /// </summary>
        static int serial;
        /// <summary>
        /// CscaKey signs the real DSCs. EcKey and RsaKey are the DSC keys that sign codes. RogueKey
        /// signs RogueDsc and, in one test case, a code.
        /// </summary>
        public static readonly AsymmetricCipherKeyPair CscaKey = Ec(), EcKey = Ec(), RogueKey = Ec(),
            RsaKey = Keys("RSA", new KeyGenerationParameters(Random, 2048));
        /// <summary>
        /// RogueDsc carries EcKey's public key, so only the key that signed it sets it apart from
        /// EcDsc.
        /// </summary>
        public static readonly X509Certificate Csca = Cert("CSCA", CscaKey.Public, CscaKey.Private),
            EcDsc = Cert("DSC EC", EcKey.Public, CscaKey.Private), RsaDsc = Cert("DSC RSA", RsaKey.Public, CscaKey.Private),
            RogueDsc = Cert("DSC rogue", EcKey.Public, RogueKey.Private);
        // The DSC that signs the rules is listed as the upload certificate too.
        public static readonly TrustList[] TrustLists = { Entry(Csca, CertificateType.CSCA), Entry(EcDsc, CertificateType.DSC),
            Entry(RsaDsc, CertificateType.DSC), Entry(EcDsc, CertificateType.UPLOAD) };
        /// <summary>
        /// A whole-day UTC value one year ahead, written into each code as the exp claim.
        /// </summary>
        public static readonly DateTime Expires = DateTime.UtcNow.Date.AddYears(1);

        /// <summary>
        /// The shared start of every payload. It leaves the object open, so each entry in Payloads
        /// appends its own section and the closing brace.
        /// </summary>
        const string Person = "{'ver':'1.3.0','nam':{'fn':'Петровић','fnt':'PETROVIC','gn':'Марко','gnt':'MARKO'},'dob':'1990-05-12',";
        /// <summary>
        /// Lacks nam and has an empty v array; the core tests use it for schema and decode
        /// failures.
        /// </summary>
        public const string NoName = "{'ver':'1.3.0','dob':'1990-05-12','v':[]}";
        /// <summary>
        /// Each key names the single section its payload carries, with one entry in it.
        /// </summary>
        public static readonly Dictionary<string, string> Payloads = new Dictionary<string, string>
        {
            ["v"] = Person + "'v':[{'tg':'840539006','vp':'1119349007','mp':'EU/1/20/1528','ma':'ORG-100030215','dn':2,'sd':2,'dt':'2021-06-01','co':'RS','is':'MZ','ci':'URN:UVCI:01:RS:1'}]}",
            ["t"] = Person + "'t':[{'tg':'840539006','tt':'LP6464-4','sc':'2021-06-01T10:00:00Z','tr':'260415000','tc':'Lab','co':'RS','is':'MZ','ci':'URN:UVCI:01:RS:2'}]}",
            ["r"] = Person + "'r':[{'tg':'840539006','fr':'2021-05-01','co':'RS','is':'MZ','df':'2021-05-20','du':'2021-11-01','ci':'URN:UVCI:01:RS:3'}]}",
        };

        /// <summary>
        /// The outer window runs from yesterday to tomorrow relative to startup, so now falls
        /// inside it. The signed rule JSON carries its own, wider window.
        /// </summary>
        public static readonly ValidationRule Rule = new ValidationRule
        {
            ValidFrom = DateTimeOffset.UtcNow.AddDays(-1), ValidTo = DateTimeOffset.UtcNow.AddDays(1),
            Cms = SignedRule(Unquote("{'Identifier':'VR-RS-0001','Engine':'CERTLOGIC','Logic':{'var':'payload.v'},'ValidFrom':'2020-01-01T00:00:00Z','ValidTo':'2099-01-01T00:00:00Z'}")),
        };

        /// <summary>
        /// A module initializer runs once as the test assembly loads, before any test class is
        /// touched. That way ShinyHost.ServiceProvider is already set when static fields such as
        /// the shared validation service are created.
        /// </summary>
        [ModuleInitializer]
        internal static void InitShinyHost()
        {
            var services = new ServiceCollection();
            services.AddSingleton<IDCCSchemaValidator, DCCSchemaValidator>();
            services.AddSingleton<IDGCDataProvider, FakeDataProvider>();
            services.AddSingleton<IDGCRuleValidator, FakeRuleValidator>();
            ShinyHost.ServiceProvider = services.BuildServiceProvider();
        }

        /// <summary>
        /// Replaces every single quote with a double quote, so payload text written this way cannot
        /// contain an apostrophe.
        /// </summary>
        public static string Unquote(string quoted) => quoted.Replace('\'', '"');

        /// <summary>
        /// "HC1:" + Base45(zlib(COSE_Sign1 tag 18 over a CWT with iss, exp, iat and -260/1)), ES256 or PS256.
        /// </summary>
        public static string Code(string payload, bool rsa = false, AsymmetricKeyParameter key = null, byte[] kid = null, string iss = "RS")
        {
            // The health certificate JSON becomes CBOR and sits at key 1 of the -260 claim map.
            var hcert = CBORObject.NewMap().Add(1, CBORObject.FromJSONString(Unquote(payload)));
            // CWT claims: 1 is the issuer, 4 the expiry (Expires) and 6 the issue time, both times
            // in Unix seconds. These encoded bytes become the signed payload.
            var content = CBORObject.NewMap().Add(1, iss).Add(4, new DateTimeOffset(Expires).ToUnixTimeSeconds())
                .Add(6, DateTimeOffset.UtcNow.ToUnixTimeSeconds()).Add(-260, hcert).EncodeToBytes();
            // Protected header: key 1 is the algorithm, -37 for PS256 or -7 for ES256, and key 4
            // is the kid. Without an override the kid belongs to the DSC whose key signs, so it
            // resolves in the trust list.
            var prot = CBORObject.NewMap().Add(1, rsa ? -37 : -7).Add(4, kid ?? Kid(rsa ? RsaDsc : EcDsc)).EncodeToBytes();
            // COSE Sig_structure: the context "Signature1", the protected header bytes, an empty
            // external AAD and the payload bytes. The signature covers this whole array, not the
            // payload alone.
            var toSign = CBORObject.NewArray().Add("Signature1").Add(prot).Add(new byte[0]).Add(content).EncodeToBytes();
            // PLAIN-ECDSA gives r and s concatenated, the form COSE expects instead of DER, and
            // RSA uses PSS to match PS256.
            var signer = SignerUtilities.GetSigner(rsa ? "SHA256withRSA/PSS" : "SHA256withPLAIN-ECDSA");
            // A key override changes only the signer while the header still names the usual DSC,
            // so the signature cannot verify.
            signer.Init(true, key ?? (rsa ? RsaKey : EcKey).Private);
            signer.BlockUpdate(toSign, 0, toSign.Length);
            // COSE_Sign1 array: the protected bytes, an empty unprotected map, the payload and the
            // signature.
            var cose = CBORObject.NewArray().Add(prot).Add(CBORObject.NewMap()).Add(content).Add(signer.GenerateSignature());
            // Tag 18 marks COSE_Sign1. The tagged bytes are then zlib-compressed, Base45-encoded
            // and prefixed.
            return "HC1:" + Base45.Default.Encode(Zlib(CBORObject.FromObjectAndTag(cose, 18).EncodeToBytes()));
        }

        public static byte[] Zlib(byte[] data)
        {
            var output = new MemoryStream();
            // Disposing the ZLibStream writes the final block and the checksum, so the array is
            // read only afterwards. MemoryStream.ToArray still works once the stream has been
            // closed.
            using (var zlib = new ZLibStream(output, CompressionLevel.Optimal))
                zlib.Write(data);
            return output.ToArray();
        }

        /// <summary>
        /// Every entry is filed under country "RS", which is why other issuers find no trust lists.
        /// Kid and RawData are Base64 of the same values the codes carry.
        /// </summary>
        public static TrustList Entry(X509Certificate cert, CertificateType type) => new TrustList
        {
            Country = "RS", CertificateType = type, Kid = Convert.ToBase64String(Kid(cert)),
            RawData = Convert.ToBase64String(cert.GetEncoded()),
        };

        /// <summary>
        /// The kid is the first 8 bytes of the SHA-256 hash of the certificate's DER encoding, the
        /// same value Code places in the protected header.
        /// </summary>
        static byte[] Kid(X509Certificate cert) => System.Security.Cryptography.SHA256.HashData(cert.GetEncoded()).Take(8).ToArray();

        /// <summary>
        /// P-256, the curve ES256 signs with.
        /// </summary>
        static AsymmetricCipherKeyPair Ec() => Keys("EC", new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, Random));

        static AsymmetricCipherKeyPair Keys(string algorithm, KeyGenerationParameters parameters)
        {
            var generator = GeneratorUtilities.GetKeyPairGenerator(algorithm);
            generator.Init(parameters);
            return generator.GenerateKeyPair();
        }

        /// <summary>
        /// Every certificate names CN=CSCA as issuer whatever key signs it, and is signed with
        /// ECDSA over SHA-256, so signerKey must be an EC key. The subject key may be EC or RSA.
        /// </summary>
        static X509Certificate Cert(string name, AsymmetricKeyParameter publicKey, AsymmetricKeyParameter signerKey)
        {
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ValueOf(++serial));
            generator.SetIssuerDN(new X509Name("CN=CSCA"));
            generator.SetSubjectDN(new X509Name("CN=" + name));
            // Starts a day before creation, so the certificate is already valid while tests run.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(Expires);
            generator.SetPublicKey(publicKey);
            return generator.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", signerKey));
        }

        static string SignedRule(string json)
        {
            var generator = new CmsSignedDataGenerator();
            // EcKey signs the rule through the EcDsc certificate, which is also added to the
            // message so a verifier can find it there.
            generator.AddSigner(EcKey.Private, EcDsc, CmsSignedGenerator.DigestSha256);
            generator.AddCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new[] { EcDsc })));
            // The true argument encapsulates the JSON inside the SignedData. The DER result goes
            // out as Base64.
            return Convert.ToBase64String(generator.Generate(new CmsProcessableByteArray(Encoding.UTF8.GetBytes(json)), true).GetEncoded());
        }
    }

    /// <summary>The gateway's cached data: the test trust list for RS, one signed rule.</summary>
    class FakeDataProvider : IDGCDataProvider
    {
        /// <summary>
        /// Always the current time, so the cached data never looks old.
        /// </summary>
        public DateTime DataTimestampUtc => DateTime.UtcNow;
        public Task<List<string>> GetOnboardedCountriesAsync() => Task.FromResult(new List<string> { "RS" });
        public Task<List<string>> GetValueSetIdsAsync() => throw new NotImplementedException();
        public Task<List<ValueSet>> GetValueSetsAsync() => throw new NotImplementedException();
        /// <summary>
        /// Returns the one rule, keyed by its identifier, whatever country is asked for.
        /// </summary>
        public Task<Dictionary<string, List<ValidationRule>>> GetValidationRulesForCountryAsync(string country) =>
            Task.FromResult(new Dictionary<string, List<ValidationRule>> { ["VR-RS-0001"] = new List<ValidationRule> { TestCertificates.Rule } });
        /// <summary>
        /// Filtering by country gives the four RS entries for "RS" and an empty list for any other
        /// issuer, which produces CertificatesNotStored.
        /// </summary>
        public Task<List<TrustList>> GetTrustListsForCountryAsync(string country) =>
            Task.FromResult(TestCertificates.TrustLists.Where(t => t.Country == country).ToList());
        /// <summary>
        /// No refresh is ever due, and RefreshData below does nothing, so no data is fetched.
        /// </summary>
        public bool IsRefreshRequired(string country = null) => false;
        public Task RefreshData(bool force = false, string country = null, CancellationToken cancelToken = default) => Task.CompletedTask;
    }

    /// <summary>Stands for CertLogic: the rule passes when the payload has a vaccination.</summary>
    class FakeRuleValidator : IDGCRuleValidator
    {
        /// <summary>
        /// Passes only when V is non-null and has an entry. The message is built on success as
        /// well.
        /// </summary>
        public Task<(bool success, string message)> ValidateRuleAsync(DGCJson dgc, DGCBusinessRule rule, string destinationCountry, bool checkDateValidity = true) =>
            Task.FromResult((dgc.V?.Any() == true, rule.Identifier + ": no vaccination"));
        public Task<bool> ValidateRuleAsync(string dgcJson, string ruleJson, string destinationCountry, bool checkDateValidity = true) => throw new NotImplementedException();
    }
}
