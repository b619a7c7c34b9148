/*
 * Parses a COSE_Sign1 message from raw CBOR bytes and keeps its parts for signature checking and
 * JSON dumping. Create builds the object and runs initialize, which checks the array shape and
 * tags. extractSections then reads the four sections in order, decodes the payload as a CWT and
 * derives the key ID. A failed check throws CoseException with a COSEStatus, and a CBOR decode
 * error escapes as thrown. GetParameters hands the protected header bytes, payload and signature
 * on for verification.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using PeterO.Cbor;

namespace DGC.Validation.Models
{
    public class COSE_Sign1
    {
        /// <summary>
        /// Tag 18 marks a COSE_Sign1 message, and header labels 4 and 1 are the key ID and
        /// algorithm, as COSE defines them.
        /// </summary>
        public const int COSETag = 18;
        public const int COSEHeaderKid = 4;
        public const int COSEAlg = 1;
        public string KId { get; private set; }
        public CWT Cwt { get; private set; }
        CBORObject protectedParameters { get; set; }
        CBORObject unprotectedParameters { get; set; }
        byte[] protectedParametersArray { get; set; }

        byte[] content { get; set; }
        byte[] signature { get; set; }
        COSERawData data { get; }
        CBORObject sourceObject { get; set; }


        COSE_Sign1(COSERawData data)
        {
            this.data = data;
        }

        /// <summary>
        /// The constructor is private and this is its only caller, so every instance has passed the
        /// structure checks; malformed input throws instead of returning.
        /// </summary>
        public static COSE_Sign1 Create(COSERawData data)
        {
            var cose = new COSE_Sign1(data);
            cose.initialize();
            return cose;
        }

        void initialize()
        {
            var cbor = CBORObject.DecodeFromBytes(data.Data);
            sourceObject = cbor;

            //Check Tags
            if (!(cbor.Type == CBORType.Array))
                throw new Exceptions.CoseException(Results.COSEStatus.InvalidObject);

            // At most two tags are allowed: the innermost must be 18, and with two tags the outer
            // one must be 61, the CWT tag. With a single tag the outer and inner tags coincide, so
            // only the check against 18 applies; an untagged array is also accepted.
            if (cbor.IsTagged)
            {
                if (cbor.TagCount > 2)
                    throw new Exceptions.CoseException(Results.COSEStatus.InvalidTags, $"COSE contains too many tags {cbor.TagCount}");

                int v = cbor.MostInnerTag.ToInt32Unchecked();
                if (!(v == COSETag))
                    throw new Exceptions.CoseException(Results.COSEStatus.InvalidTags, $"COSE has invalid tag: {v}");

                v = cbor.MostOuterTag.ToInt32Unchecked();
                if (cbor.TagCount == 2)
                    if (!(v == 61))
                        throw new Exceptions.CoseException(Results.COSEStatus.InvalidTags, $"COSE has invalid CWT tag: {v}");
            }

            //4 Sections are needed
            if (!(cbor.Count == 4))
                throw new Exceptions.CoseException(Results.COSEStatus.InvalidObject, $"Invalid COSE structure. 4 sections are needed, found {cbor.Count}");
            extractSections(cbor);

        }

        void extractSections(CBORObject cbor)
        {
            var section = cbor[0];
            if (!(section.Type == CBORType.ByteString))
                throw new Exceptions.CoseException(Results.COSEStatus.InvalidSection1);
            var rawProtectedParameters = section.GetByteString();

            // An empty protected byte string stands for an empty map, and bytes that decode to an
            // empty map still give a zero-length array, so the signing input is empty whenever
            // there are no protected headers.
            protectedParameters = rawProtectedParameters.Length == 0 ? CBORObject.NewMap() : CBORObject.DecodeFromBytes(rawProtectedParameters);
            protectedParametersArray = protectedParameters.Count == 0 ? new byte[] { } : rawProtectedParameters;

            section = cbor[1];
            if (!(section.Type == CBORType.Map))
                throw new Exceptions.CoseException(Results.COSEStatus.InvalidSection2);
            unprotectedParameters = section;

            section = cbor[2];
            if (!(section.Type == CBORType.ByteString))
                throw new Exceptions.CoseException(Results.COSEStatus.InvalidSection3);
            content = section.GetByteString();

            // The payload is parsed as a CWT before section 4 is checked, so a bad payload is
            // reported ahead of a bad signature section.
            Cwt = CWT.Create(new CWTRawData(content));

            section = cbor[3];
            if (!(section.Type == CBORType.ByteString))
                throw new Exceptions.CoseException(Results.COSEStatus.InvalidSection4);
            signature = section.GetByteString();

            KId = getKid();
        }

        string getKid()
        {
            //Extract KID from header
            var protectedKid = protectedParameters[COSEHeaderKid];
            var unprotectedKid = unprotectedParameters[COSEHeaderKid];
            // A key ID in the protected header wins over one in the unprotected header; the bytes
            // come back as Base64, or null when neither header has label 4.
            var kidBytes = protectedKid != null ? protectedKid.GetByteString() : unprotectedKid?.GetByteString();
            if (kidBytes == null) return null;
            var result = Convert.ToBase64String(kidBytes);
            return result;
        }

        public COSESignatureParameters GetParameters()
        {
            var result = new COSESignatureParameters(protectedParametersArray, protectedParameters, content, signature);
            return result;
        }

        
        /// <summary>
        /// Dumps all four sections, with section 2 replaced by the decoded CWT's JSON instead of
        /// its raw byte string.
        /// </summary>
        public string ToJSON()
        {
            CBORObject[] arr = new CBORObject[4];
            for (int i = 0; i < 4; i++)
                arr[i] = sourceObject[i];

            string cwt = Cwt.ToJSON();
            var obj = new { s0 = ToJsonObject(arr[0]), s1 = ToJsonObject(arr[1]), s2 = Newtonsoft.Json.JsonConvert.DeserializeObject(cwt), s3 = ToJsonObject(arr[3]) };
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.Indented);
            return json;
        }

        /// <summary>
        /// Round-trips through a JSON string so the section nests as a JSON value rather than as
        /// quoted text.
        /// </summary>
        internal static object ToJsonObject(CBORObject cb) => JsonConvert.DeserializeObject(cb.ToJSONString());
    }
}
