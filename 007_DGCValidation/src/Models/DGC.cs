/*
 * Builds the decoded health certificate from a CWT. The embedded CBOR is converted to JSON and
 * checked by the IDCCSchemaValidator resolved from ShinyHost; only then is it parsed into DGCJson.
 * Create returns null when DgcV1 is missing or the schema check fails. Otherwise it attaches the
 * CWT issue and expiry times as RuleValidationData.
 */
using System;
using DGC.Contract;
using DGC.Contract.Model;
using Formatting = Newtonsoft.Json.Formatting;
using Shiny;
using PeterO.Cbor;

namespace DGC.Validation.Models
{
    public class DGC
    {
        public bool IsValidJSON { get; private set; }
        public DGCJson Source { get; private set; }

        private DGC() { }

        public static DGC Create(CWT cwt)
        {
            var sut = new DGC();
            sut.initialize(cwt.DgcV1);
            if (!sut.IsValidJSON)
                return null;

            // A missing time claim would become default(DateTime) here.
            var externalData = new DGCJsonExternalData
            {
                IssuingDate = (DateTimeOffset) cwt.IssuedAt.GetValueOrDefault(), // must be set, cause IsValidJSON = true
                ExpirationDate = (DateTimeOffset) cwt.Expiration.GetValueOrDefault()
            };

            sut.Source.RuleValidationData = externalData;
            return sut;
        }

        private void initialize(DGCV1RawData data)
        {
            if (data == null) return;
            var cbor = CBORObject.DecodeFromBytes(data.Data, CBOREncodeOptions.Default);
            var json = cbor.ToJSONString();
            var validation = ShinyHost.Resolve<IDCCSchemaValidator>().Validate(json);
            if (validation.Success)
                Source = DGCJson.FromJson(json);

            IsValidJSON = validation.Success;
        }
    }
}
