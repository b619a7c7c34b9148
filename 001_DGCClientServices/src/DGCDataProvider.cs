/*
 * Serves cached gateway data (value sets, onboarded countries, trust lists and validation rules)
 * from the secure user settings, asking the refresher to reload first when the cache is too old or
 * lacks the wanted country. Each getter runs IsRefreshRequired, awaits a refresh if needed, then
 * reads the settings directly. The refresher's result tuple is not checked, so after a failed
 * refresh the getters return whatever the settings already held. RefreshData lets callers force a
 * reload.
 */
using DGC.Client.Contract;
using DGC.Client.Contract.Settings;
using DGC.Contract;
using DGC.Contract.Model;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace DGC.Client.Services
{
    public class DGCDataProvider : IDGCDataProvider
    {
        private readonly IDGCDataRefresher _refresher;
        private readonly ISecureUserSettings _userSettings;
        private readonly IAppSettings _appSettings;

        public DGCDataProvider(IDGCDataRefresher refresher, ISecureUserSettings userSettings, IAppSettings appSettings)
        {
            _refresher = refresher;
            _userSettings = userSettings;
            _appSettings = appSettings;
        }

        /// <summary>
        /// Only the refresher's success path sets this, so it reports the last complete refresh.
        /// </summary>
        public DateTime DataTimestampUtc => _userSettings.CacheTimestampUtc;

        /// <summary>
        /// True when the timestamp is older than RefreshIntervalHours. With a fresh cache and a
        /// non-empty country, it is also true when either per-country dictionary is null or lacks
        /// that country. Example: with a 24-hour interval, a timestamp 30 hours old gives true. A
        /// timestamp 2 hours old, with rules cached for the country but no trust lists, also gives
        /// true.
        /// </summary>
        public bool IsRefreshRequired(string country = null)
        {
            // An empty country, or an empty default, skips the per-country checks below, so only
            // age counts.
            if (country == null)
                country = _appSettings.DGCGateway.DefaultCountry;

            var cacheIsInvalid = _userSettings.CacheTimestampUtc < DateTime.UtcNow.Subtract(TimeSpan.FromHours(_appSettings.DGCGateway.RefreshIntervalHours));

            if (!cacheIsInvalid && !string.IsNullOrEmpty(country))
            {
                // Comparing with `!= true` treats a null dictionary the same as a missing key.
                if (_userSettings.CachedValidationRulesForCountries?.ContainsKey(country) != true)
                {
                    return true;
                }

                if (_userSettings.CachedTrustListsForCountries?.ContainsKey(country) != true)
                {
                    return true;
                }
            }

            return cacheIsInvalid;
        }

        public async Task<List<string>> GetValueSetIdsAsync()
        {
            // The check uses the default country, but the refresh passes no country, so the
            // refresher reloads every onboarded country.
            if (IsRefreshRequired())
            {
                // Refresh data
                await _refresher.RefreshDataAsync();
            }

            return _userSettings.CachedValueSetIds;
        }

        public async Task<List<ValueSet>> GetValueSetsAsync()
        {
            if (IsRefreshRequired())
            {
                // Refresh data
                await _refresher.RefreshDataAsync();
            }

            return _userSettings.CachedValueSets;
        }

        public async Task<List<string>> GetOnboardedCountriesAsync()
        {
            if (IsRefreshRequired())
            {
                // Refresh data
                await _refresher.RefreshDataAsync();
            }

            return _userSettings.CachedOnboardedCountries;
        }

        public async Task<List<TrustList>> GetTrustListsForCountryAsync(string country)
        {
            // Passing the country makes the refresher fetch that one plus those already cached,
            // not all countries.
            if (IsRefreshRequired(country))
            {
                // Refresh data
                await _refresher.RefreshDataAsync(country);
            }

            // A country still absent after the refresh yields an empty list, whereas the rules
            // getter below yields null.
            return _userSettings.CachedTrustListsForCountries?.ContainsKey(country) == true ? _userSettings.CachedTrustListsForCountries[country] : new List<TrustList>();
        }

        public async Task<Dictionary<string, List<ValidationRule>>> GetValidationRulesForCountryAsync(string country)
        {
            if (IsRefreshRequired(country))
            {
                // Refresh data
                await _refresher.RefreshDataAsync(country);
            }

            if (_userSettings.CachedValidationRulesForCountries?.ContainsKey(country) == true)
                return _userSettings.CachedValidationRulesForCountries[country];

            return null;
        }

        /// <summary>
        /// Unlike the getters, the default country is applied before both the check and the refresh
        /// call, so a forced refresh targets that country.
        /// </summary>
        public async Task RefreshData(bool force = false, string country = null, CancellationToken cancelToken = default)
        {
            if (country == null)
                country = _appSettings.DGCGateway.DefaultCountry;

            if (force || IsRefreshRequired(country))
            {
                await _refresher.RefreshDataAsync(country, cancelToken);
            }
        }
    }
}
