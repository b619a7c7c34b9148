/*
 * Declares persisted user settings: the selected environment and culture, cached gateway data
 * stamped with a UTC time, and saved UserDGCStorage entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DGC.Contract;
using DGC.Contract.Model;
using Environment = DGC.Contract.Environment;

namespace DGC.Client.Contract.Settings
{
    public interface ISecureUserSettings
    {
        Environment SelectedEnvironment { get; set; }

        string SelectedCultureCode { get; set; }

        List<string> CachedValueSetIds { get; set; }

        List<ValueSet> CachedValueSets { get; set; }

        List<string> CachedOnboardedCountries { get; set; }

        Dictionary<string, List<TrustList>> CachedTrustListsForCountries { get; set; }

        /// <summary>
        /// Each value has the same shape as the result of the gateway's rules-by-country call.
        /// </summary>
        Dictionary<string, Dictionary<string, List<ValidationRule>>> CachedValidationRulesForCountries { get; set; }

        DateTime CacheTimestampUtc { get; set; }

        CultureInfo GetSelectedCulture();

        /// <summary>
        /// This interface gives the property no setter. SaveUserDGC and DeleteUserDGC are the
        /// declared ways to change it, and each returns a list.
        /// </summary>
        List<UserDGCStorage> SavedUserDGCs { get; }

        List<UserDGCStorage> SaveUserDGC(UserDGCStorage userDGCStorage);

        List<UserDGCStorage> DeleteUserDGC(UserDGCStorage userDGCStorage);

        void ClearCache(bool clearDGCs);

        bool IsCacheEmpty();
    }
}
