/*
 * Looks up display texts for coded certificate fields in value sets that the data provider
 * fetches. Callers get an instance only through the async Create factory, which resolves the
 * provider and awaits the value-set download before returning. Each public getter is tied to one
 * value-set id and calls getValueSetValue. That returns the entry's Display text, or the key
 * wrapped in brackets when it cannot be resolved.
 */
using DGC.Contract;
using DGC.Contract.Model;
using Shiny;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DGC.Client.Mobile.ViewModel.Models
{
    internal class ValueSetExtractor
    {
        /// <summary>
        /// The constructor is private and Initialize does the loading, so callers must await this
        /// factory and never receive a half-built instance.
        /// </summary>
        public static async Task<ValueSetExtractor> Create()
        {
            ValueSetExtractor res = new ValueSetExtractor();
            await res.Initialize();
            return res;
        }

        const string vaccineTypeId = "sct-vaccines-covid-19";
        const string vaccineNameId = "vaccines-covid-19-auth-holders";
        const string vaccineTargetedDiseaseId = "disease-agent-targeted";
        const string vaccineNames = "vaccines-covid-19-names";
        const string labResult = "covid-19-lab-result";
        const string testType = "covid-19-lab-test-type";
        const string testManufacturers = "covid-19-lab-test-manufacturer-and-name";

        private IDGCDataProvider provider;

        private List<ValueSet> valueSets;

        private ValueSetExtractor()
        {
            provider = ShinyHost.Resolve<IDGCDataProvider>();
        }

        private async Task Initialize()
        {
            valueSets = await provider.GetValueSetsAsync();
        }


        /// <summary>
        /// Returns null when no loaded set has this id. If ids repeat, the first match wins.
        /// </summary>
        private ValueSet getValueSet(string valueSetId)
        {
            var vs = valueSets.FirstOrDefault(x => x.ValueSetId == valueSetId);
            return vs;
        }

        /// <summary>
        /// A null or empty key comes back unchanged. A missing set, a missing key or a null entry
        /// all give the bracketed key, so key "X" not found yields "[X]".
        /// </summary>
        private string getValueSetValue(string valueSetId, string valueSetKey)
        {
            if (string.IsNullOrEmpty(valueSetKey))
                return valueSetKey;
            var vs = getValueSet(valueSetId);
            if (vs is not null)
            {
                if (vs.ValueSetValues.ContainsKey(valueSetKey))
                {
                    var value = vs.ValueSetValues[valueSetKey];
                    if (value is not null)
                        return value.Display;
                }
            }
            return keyNotFoundString(valueSetKey);
        }

        private string keyNotFoundString(string key) => $"[{key}]";

        public string GetVP(string key)
        {
            var res = getValueSetValue(vaccineTypeId, key);
            return res;
        }

        public string GetMA_Vaccine(string key)
        {
            var res = getValueSetValue(vaccineNameId, key);
            return res;
        }

        public string GetMA_Test(string key)
        {
            var res = getValueSetValue(testManufacturers, key);
            return res;
        }

        /// <summary>
        /// Unlike GetVP and the two GetMA methods, a null or empty key here yields "[]" instead of
        /// being passed back unchanged. GetTT and GetTr behave the same way.
        /// </summary>
        public string GetTG(string key)
        {
            if (string.IsNullOrEmpty(key))
                return keyNotFoundString(key);
            var res = getValueSetValue(vaccineTargetedDiseaseId, key);
            return res;
        }

        public string GetTT(string key)
        {
            if (string.IsNullOrEmpty(key))
                return keyNotFoundString(key);
            var res = getValueSetValue(testType, key);
            return res;
        }

        public string GetTr(string key)
        {
            if (string.IsNullOrEmpty(key))
                return keyNotFoundString(key);
            var res = getValueSetValue(labResult, key);
            return res;
        }
    }
}
