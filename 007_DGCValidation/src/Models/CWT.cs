/*
 * Decodes a CWT payload into its issuer, expiry, issued-at and embedded health certificate. Create
 * decodes the bytes and requires a CBOR map, then extractData reads each claim by its numeric key.
 * Any absent claim leaves the matching property null.
 */
using System;
using DGC.Validation.Exceptions;
using DGC.Validation.Extensions;
using PeterO.Cbor;

namespace DGC.Validation.Models
{
    // CWT/CBOR Web Token (RFC 8392)
    public class CWT
    {
        public const int MESSAGE_TAG = 61;
        public const int EU_DGC_V1_MESSAGE_TAG = 1;
        /// <summary>
        /// Claim key of the health certificate container; getDgcV1 reads entry 1 inside it.
        /// </summary>
        public const int HCERT_CLAIM_KEY = -260;
        public string Issuer { get; private set; }
        public DateTime? Expiration { get; private set; }
        public DateTime? IssuedAt { get; private set; }
        public DGCV1RawData DgcV1 { get; private set; }
        private CBORObject cwtObject { get; set; }

        private CWT() { }

        public static CWT Create(CWTRawData data)
        {
            var sut = new CWT();
            sut.initialize(data);
            return sut;
        }

        private void initialize(CWTRawData data)
        {
            // Malformed CBOR makes DecodeFromBytes throw before the map check runs.
            var cbor = CBORObject.DecodeFromBytes(data.Data);
            if (cbor.Type != CBORType.Map)
            {
                throw new CwtException("CWT data is not valid.");
            }

            cwtObject = cbor;
            extractData();
        }

        private void extractData()
        {
            Issuer = getIssuer();
            Expiration = getExpiration();
            IssuedAt = getIssuedAt();
            DgcV1 = getDgcV1();
        }

        private string getIssuer()
        {
            //key - 1
            var cbor = cwtObject[1];
            // A missing issuer gives null, which DGCVerifier rejects as DGCFormatError.
            return cbor?.AsString();
        }

        private DateTime? getExpiration()
        {
            //key - 4
            var cbor = cwtObject[4];
            return cbor?.ToDateTime();
        }

        private DateTime? getIssuedAt()
        {
            //key - 6
            var cbor = cwtObject[6];
            return cbor?.ToDateTime();
        }

        private DGCV1RawData getDgcV1()
        {
            var cborDgc = cwtObject[HCERT_CLAIM_KEY];
            // The inner certificate map is re-encoded to bytes so DGC.Create can decode it afresh.
            // A missing container or entry gives a null DgcV1.
            var dgcBytes = cborDgc?[1]?.EncodeToBytes();
            return dgcBytes != null 
                ? new DGCV1RawData(dgcBytes) 
                : null;
        }

        public string ToJSON()
        {
            var json = cwtObject.ToJSONString();
            return json;
        }
    }
}
