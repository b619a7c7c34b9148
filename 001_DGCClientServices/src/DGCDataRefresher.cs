/*
 * Downloads gateway data through the Apizr manager: the country list, value set ids with each
 * value set, and per-country trust lists and validation rules. It then writes all of it to the
 * secure user settings, stamping the cache time last. No setting is written until every request
 * has returned, so a failure part-way leaves the stored timestamp and lists as they were.
 * Exceptions, cancellation included, are caught and returned as (false, message) rather than
 * thrown.
 */
using Apizr;
using DGC.Client.Contract;
using DGC.Client.Contract.Settings;
using DGC.Contract;
using DGC.Contract.Model;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace DGC.Client.Services
{
    public class DGCDataRefresher : IDGCDataRefresher
    {
        private readonly IApizrManager<IDGCGatewayApi> _dgcGatewayApi = default!;
        private readonly ISecureUserSettings _settings = default!;

        public DGCDataRefresher(ISecureUserSettings settings, IApizrManager<IDGCGatewayApi> dgcGatewayApi)
        {
            _settings = settings;
            _dgcGatewayApi = dgcGatewayApi;
        }

        public async Task<(bool success, string errorMessage)> RefreshDataAsync(string country = null, CancellationToken cancelToken = default, [CallerMemberName] string memberName = null)
        {
            try
            {
                // Fetch countries list
                var onboardedCountries = await _dgcGatewayApi.ExecuteAsync((ct, api) => api.GetCountryListAsync(ct), cancelToken);

                // Fetch ValueSetIds
                var allValueSetIds = await _dgcGatewayApi.ExecuteAsync((ct, api) => api.GetValueSetsAsync(ct), cancelToken);

                // fetch Trust list data for country
                var trustLists = _settings.CachedTrustListsForCountries ?? new Dictionary<string, List<TrustList>>();
                // A null country refreshes every onboarded country; otherwise that one, if onboarded,
                // and the onboarded countries already cached, as the timestamp below covers them all.
                foreach (var c in onboardedCountries.Where(c => country == null || c == country || trustLists.ContainsKey(c)))
                {
                    // Three requests per country, one each for DCC, Recovery and Test. They are
                    // joined in that order into one list that replaces the country's previous
                    // entry.
                    var dccTrustlist = await _dgcGatewayApi.ExecuteAsync((ct, api) => api.GetTrustsListsByTypeAndCountryAsync(CertificateType.DCC.ToString(), c, ct), cancelToken);
                    var recoveryTrustlist = await _dgcGatewayApi.ExecuteAsync((ct, api) => api.GetTrustsListsByTypeAndCountryAsync(CertificateType.Recovery.ToString(), c, ct), cancelToken);
                    var testTrustlist = await _dgcGatewayApi.ExecuteAsync((ct, api) => api.GetTrustsListsByTypeAndCountryAsync(CertificateType.Test.ToString(), c, ct), cancelToken);

                    List<TrustList> country_trustLists = dccTrustlist.ToList();
                    country_trustLists.AddRange(recoveryTrustlist);
                    country_trustLists.AddRange(testTrustlist);

                    trustLists[c] = country_trustLists;
                }

                // fetch validation rules data for country
                var validationRules = _settings.CachedValidationRulesForCountries ?? new Dictionary<string, Dictionary<string, List<ValidationRule>>>();
                // Same selection as for trust lists, but checked against the keys of the cached
                // rules dictionary.
                foreach (var c in onboardedCountries.Where(c => country == null || c == country || validationRules.ContainsKey(c)))
                {
                    validationRules[c] = await _dgcGatewayApi.ExecuteAsync((ct, api) => api.GetValidationRulesByCountryAsync(c, ct), cancelToken);
                }

                List<ValueSet> valueSets = new List<ValueSet>();

                // Value sets are fetched one at a time in id order, so each entry of valueSets
                // lines up by index with CachedValueSetIds.
                foreach (string valueSetId in allValueSetIds)
                {
                    var valueSet = await _dgcGatewayApi.ExecuteAsync((ct, api) => api.GetValueSetByIdAsync(valueSetId, ct), cancelToken);

                    valueSets.Add(valueSet);
                }

                _settings.CachedValueSetIds = allValueSetIds.ToList();

                _settings.CachedValueSets = valueSets;
                _settings.CachedOnboardedCountries = onboardedCountries.ToList();
                _settings.CachedTrustListsForCountries = null;
                _settings.CachedTrustListsForCountries = trustLists;
                _settings.CachedValidationRulesForCountries = null;
                _settings.CachedValidationRulesForCountries = validationRules;
                // The timestamp is written after every list, and it is what IsRefreshRequired
                // compares against the refresh interval.
                _settings.CacheTimestampUtc = System.DateTime.UtcNow;

            }
            catch (System.Exception e)
            {
                // An inner IOException is reported as "No network". Otherwise the exception's own
                // message is used, and "API Error" appears only when that message is null.
                var message = e.InnerException is IOException ? "No network" : e.Message ?? "API Error";
                return (false, message);
            }

            return (true, null);
        }

    }
}
