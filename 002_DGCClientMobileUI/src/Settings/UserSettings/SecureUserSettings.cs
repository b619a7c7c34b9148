/*
 * Persisted user settings holding the selected culture, cached value sets, onboarded countries,
 * trust lists and validation rules with a cache timestamp, and the user's saved certificates. The
 * Reactive properties raise change notifications when assigned. The list edits below raise them
 * explicitly when the existing list is changed in place. ClearCache and IsCacheEmpty treat trust
 * lists and validation rules as the core of the cache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DGC.Client.Contract.Settings;
using DGC.Contract;
using DGC.Contract.Model;
using DGC.Contract.Settings.Model;
using DGC.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Shiny.Stores;

namespace DGC.Client.Mobile.UI.Settings.UserSettings
{
    /// <summary>
    /// The ObjectStoreBinder attribute ties this object to Shiny's store named "secure".
    /// </summary>
    [ObjectStoreBinder("secure")]
    public class SecureUserSettings : ReactiveObject, ISecureUserSettings
    {
        private DGC.Contract.Environment _environment;
        private string _selectedCultureCode;

        public DGC.Contract.Environment SelectedEnvironment
        {
            get => DGC.Contract.Environment.Production; 
            set {  }
        }

        public string SelectedCultureCode
        {
            // Falls back to "sr-Cyrl-RS" while no code has been set, so GetSelectedCulture always
            // has a culture name.
            get => _selectedCultureCode ?? "sr-Cyrl-RS";
            set
            {
                _selectedCultureCode = value;
                this.RaisePropertyChanged();
            }
        }
        
        [Reactive]
        public List<string> CachedValueSetIds { get; set; }

        [Reactive]
        public List<ValueSet> CachedValueSets { get; set; }
        
        [Reactive]
        public List<string> CachedOnboardedCountries { get; set; }
        
        [Reactive]
        public Dictionary<string, List<TrustList>> CachedTrustListsForCountries { get; set; }
        
        [Reactive]
        public Dictionary<string, Dictionary<string, List<ValidationRule>>> CachedValidationRulesForCountries { get; set; }

        [Reactive]
        public DateTime CacheTimestampUtc { get; set; }

        [Reactive]
        public List<UserDGCStorage> SavedUserDGCs { get; private set; }

        #region Methods

        public CultureInfo GetSelectedCulture() => new CultureInfo(SelectedCultureCode);

        public List<UserDGCStorage> SaveUserDGC(UserDGCStorage userDGCStorage)
        {
            var userDGCs = SavedUserDGCs ?? new List<UserDGCStorage>();
            // True only when a list already exists; the Reactive setter does not notify when the
            // same reference is assigned, so that case is raised by hand.
            var isSameUserDGCs = userDGCs == SavedUserDGCs;

            userDGCs.Add(userDGCStorage);
            SavedUserDGCs = userDGCs;
            
            if(isSameUserDGCs)
            {
                this.RaisePropertyChanged(nameof(SavedUserDGCs));
            }
            return userDGCs;
        }

        public List<UserDGCStorage> DeleteUserDGC(UserDGCStorage userDGCStorage)
        {
            var userDGCs = SavedUserDGCs ?? new List<UserDGCStorage>();
            var isSameUserDGCs = userDGCs == SavedUserDGCs;

            // Matches by QRHash and removes only the first match; with no match nothing changes
            // and no notification is raised.
            var dataToRemove = userDGCs.FirstOrDefault(d => d.QRHash == userDGCStorage.QRHash);

            if (dataToRemove != null)
            {
                userDGCs.Remove(dataToRemove);

                SavedUserDGCs = userDGCs;

                if (isSameUserDGCs)
                {
                    this.RaisePropertyChanged(nameof(SavedUserDGCs));
                }
            }

            return userDGCs;
        }

        public void ClearCache(bool clearDGCs)
        {
            CachedValueSetIds = null;
            CachedValueSets = null;
            CachedOnboardedCountries = null;
            CachedTrustListsForCountries = null;
            CachedValidationRulesForCountries = null;
            if (clearDGCs)
            {
                SavedUserDGCs = null;
            }
            // Resets the timestamp to DateTime.MinValue, the earliest representable time.
            CacheTimestampUtc = DateTime.MinValue;
        }

        public bool IsCacheEmpty()
        {
            // Empty unless both trust lists and validation rules hold at least one country; value
            // sets and onboarded countries are not checked, e.g. rules present but trust lists
            // null still count as empty.
            return !(CachedTrustListsForCountries != null && CachedTrustListsForCountries.Any() &&
                     CachedValidationRulesForCountries != null && CachedValidationRulesForCountries.Any());
        }

        #endregion
    }
}
