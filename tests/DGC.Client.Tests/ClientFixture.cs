// Test helpers: the gateway stand-in started on a free loopback port, and ShinyHost's container
// holding the services as the app's modules register them, over in-memory settings and a
// switchable connectivity.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using DGC.Client.Contract.Settings;
using DGC.Client.Mobile.UI.Modules;
using DGC.Contract;
using DGC.Contract.Model;
using DGC.Contract.Settings.Model;
using DGC.Tests.Shared;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Shiny;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xunit;

namespace DGC.Client.Tests
{
    /// <summary>
    /// Every test class marked [Collection("gateway")] shares this one ClientFixture. xUnit creates
    /// it once, runs those tests one after another rather than in parallel, and disposes it after
    /// the last of them.
    /// </summary>
    [CollectionDefinition("gateway")]
    public class GatewayCollection : ICollectionFixture<ClientFixture> { }

    public sealed class ClientFixture : IDisposable
    {
        /// <summary>
        /// Read once, when the class is first used, from samples.json in the test output folder.
        /// Tests look samples up by name.
        /// </summary>
        public static readonly JObject Samples = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "samples.json")));
        /// <summary>
        /// The tests mutate this same instance and the services read it, so a change made in one
        /// test stays visible to every resolved service and to every later test.
        /// </summary>
        public readonly MemorySettings Settings = new MemorySettings();
        public readonly SwitchableConnectivity Connectivity = new SwitchableConnectivity();
        public readonly string GatewayAddress;
        readonly GatewayProcess _gateway = new GatewayProcess();

        public ClientFixture()
        {
            // The gateway's address is written into the settings before the container is built.
            // GatewayAddress keeps a copy so that tests can restore BaseAddress after pointing it
            // somewhere else.
            Settings.DGCGateway.BaseAddress = GatewayAddress = _gateway.Address;

            var services = new ServiceCollection();
            // One MemorySettings object is registered under all three settings interfaces, so a
            // value written through any one of them is read back through the others.
            services.AddSingleton<ISecureUserSettings>(Settings);
            services.AddSingleton<IUserSettings>(Settings);
            services.AddSingleton<IAppSettings>(Settings);
            services.AddSingleton<IConnectivity>(Connectivity);
            services.RegisterModule<HttpModule>();
            services.RegisterModule<ServicesModule>();
            // This is registered after the modules. With Microsoft.Extensions.DependencyInjection
            // the last registration of a type is the one resolved, so this evaluator wins over any
            // earlier ICertLogicEvaluator.
            services.AddSingleton<ICertLogicEvaluator, PassingCertLogicEvaluator>();
            // ShinyHost.ServiceProvider is static, so the container is process-wide, and
            // ShinyHost.Resolve in the tests reads from it.
            ShinyHost.ServiceProvider = services.BuildServiceProvider();
        }

        public void Dispose() => _gateway.Dispose();
    }

    /// <summary>In-memory ISecureUserSettings, IUserSettings and IAppSettings in one.</summary>
    public class MemorySettings : ISecureUserSettings, IUserSettings, IAppSettings
    {
        public DGC.Contract.Environment SelectedEnvironment { get; set; }
        public string SelectedCultureCode { get; set; }
        public List<string> CachedValueSetIds { get; set; }
        public List<ValueSet> CachedValueSets { get; set; }
        public List<string> CachedOnboardedCountries { get; set; }
        public Dictionary<string, List<TrustList>> CachedTrustListsForCountries { get; set; }
        public Dictionary<string, Dictionary<string, List<ValidationRule>>> CachedValidationRulesForCountries { get; set; }
        public DateTime CacheTimestampUtc { get; set; }
        /// <summary>
        /// Only SavedUserDGCs starts out non-null. The cache members stay null until a refresh or a
        /// test fills them.
        /// </summary>
        public List<UserDGCStorage> SavedUserDGCs { get; set; } = new List<UserDGCStorage>();
        public string CurrentVersion { get; set; }
        public Dictionary<string, bool> PermissionsAsked { get; set; }
        public ConfigurationInfo Info { get; set; }
        /// <summary>
        /// This is get-only, so tests change its properties, such as BaseAddress, instead of
        /// replacing it. Its interval of 24 hours is the line the provider tests straddle with ages
        /// of 23 and 25 hours.
        /// </summary>
        public DGCGatewayConfiguration DGCGateway { get; } = new DGCGatewayConfiguration { Headers = new Dictionary<string, string>(), DefaultCountry = "RS", RefreshIntervalHours = 24 };

        /// <summary>
        /// Any service path that calls this method fails the test.
        /// </summary>
        public CultureInfo GetSelectedCulture() => throw new NotSupportedException();

        /// <summary>
        /// Appends without checking for duplicates and returns the live list itself.
        /// </summary>
        public List<UserDGCStorage> SaveUserDGC(UserDGCStorage dgc)
        {
            SavedUserDGCs.Add(dgc);
            return SavedUserDGCs;
        }

        public List<UserDGCStorage> DeleteUserDGC(UserDGCStorage dgc)
        {
            // Matches on QRHash, so every entry with that hash is removed, not only the instance
            // passed in.
            SavedUserDGCs.RemoveAll(d => d.QRHash == dgc.QRHash);
            return SavedUserDGCs;
        }

        /// <summary>
        /// All cache members are reset together, and the timestamp drops to DateTime.MinValue.
        /// Saved certificates survive unless clearDGCs is true.
        /// </summary>
        public void ClearCache(bool clearDGCs)
        {
            (CachedValueSetIds, CachedValueSets, CachedOnboardedCountries, CachedTrustListsForCountries, CachedValidationRulesForCountries, CacheTimestampUtc) = (null, null, null, null, null, DateTime.MinValue);
            if (clearDGCs)
                SavedUserDGCs.Clear();
        }

        public bool IsCacheEmpty() => throw new NotSupportedException();
    }

    public class SwitchableConnectivity : IConnectivity
    {
        /// <summary>
        /// Starts with Internet access. ClientServicesTests sets it back to Internet before each
        /// test.
        /// </summary>
        public NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;

        /// <summary>
        /// The accessors keep no handlers, so no change is ever raised. Services only see a new
        /// NetworkAccess when they read the property.
        /// </summary>
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
    }

    /// <summary>In place of the app's web-view CertLogic evaluator: every rule passes.</summary>
    public class PassingCertLogicEvaluator : ICertLogicEvaluator
    {
        public Task InitializeAsync() => Task.CompletedTask;

        /// <summary>
        /// Every expression reports success with a null message. Rule results therefore depend only
        /// on which rules are extracted, not on their logic.
        /// </summary>
        public Task<(bool isSuccess, string message)> EvaluateCertLogicExpressionOnDataAsync(string certLogic, string jsonData) => Task.FromResult((true, (string)null));
    }
}
