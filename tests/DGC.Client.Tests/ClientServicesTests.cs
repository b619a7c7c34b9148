/*
 * Tests the client services resolved from the fixture's container against the shared gateway: the
 * refresher and the data provider filling and reusing the cache, signature and rule checks on
 * sample codes, certificate storage, the refresh job, and the offline check. Every test shares one
 * MemorySettings and one connectivity object through the fixture. For that reason each test first
 * clears or sets the cache members it depends on, and the constructor restores the base address
 * and Internet access before every test. Tests that point the gateway at an unused port, or switch
 * connectivity away from Internet, rely on that reset to leave the next test working.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DGC.Client.Contract;
using DGC.Client.Mobile.Services.Jobs;
using DGC.Client.Services;
using DGC.Contract;
using DGC.Contract.Model;
using DGC.Tests.Shared;
using DGC.Validation.Services;
using Microsoft.Extensions.DependencyInjection;
using Shiny;
using Shiny.Jobs;
using Xamarin.Essentials;
using Xunit;

namespace DGC.Client.Tests
{
    [Collection("gateway")]
    public class ClientServicesTests
    {
        readonly ClientFixture _fixture;
        readonly MemorySettings _settings;

        /// <summary>
        /// xUnit creates a new instance for each test, so this reset runs before every one of them.
        /// </summary>
        public ClientServicesTests(ClientFixture fixture)
        {
            _fixture = fixture;
            _settings = fixture.Settings;
            _settings.DGCGateway.BaseAddress = fixture.GatewayAddress;
            fixture.Connectivity.NetworkAccess = NetworkAccess.Internet;
        }

        /// <summary>
        /// Casts the token to a string. An unknown sample name yields null.
        /// </summary>
        static string Sample(string name) => (string)ClientFixture.Samples[name];

        /// <summary>
        /// The refresher is resolved on each call. Passing no country refreshes every onboarded
        /// country.
        /// </summary>
        static Task<(bool success, string errorMessage)> Refresh(string country = null) => ShinyHost.Resolve<IDGCDataRefresher>().RefreshDataAsync(country);

        [Fact]
        public async Task RefresherFillsCacheForOneCountryOrAllAndKeepsItWhenGatewayIsDown()
        {
            // Empties the cache but keeps saved certificates, so the refresh below starts from
            // nothing.
            _settings.ClearCache(false);
            Assert.Equal((true, null), await Refresh("RS"));
            Assert.Equal(new[] { "RS", "ME" }, _settings.CachedOnboardedCountries);
            Assert.Equal(7, _settings.CachedValueSetIds.Count);
            // Value set IDs and value sets correspond one to one, in the same order.
            Assert.Equal(_settings.CachedValueSetIds, _settings.CachedValueSets.Select(v => v.ValueSetId));
            Assert.Equal("RS", _settings.CachedTrustListsForCountries.Keys.Single());
            // CSCA, UPLOAD and DSC from each of the DCC, Recovery and Test lists
            Assert.Equal(9, _settings.CachedTrustListsForCountries["RS"].Count);
            Assert.Equal(new[] { "VR-RS-0001", "TR-RS-0001" }, _settings.CachedValidationRulesForCountries["RS"].Keys);
            // The timestamp must fall within the last minute, which shows it was set by this
            // refresh.
            Assert.InRange(_settings.CacheTimestampUtc, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);

            // Without a country, trust lists are fetched for every onboarded country. ME gets an
            // empty rule dictionary instead of a missing entry.
            Assert.Equal((true, null), await Refresh());
            Assert.Equal(new[] { "RS", "ME" }, _settings.CachedTrustListsForCountries.Keys);
            Assert.Empty(_settings.CachedValidationRulesForCountries["ME"]);
            // One country's refresh renews the timestamp of all, so the other cached countries are fetched too.
            var stale = _settings.CachedTrustListsForCountries["ME"] = new List<TrustList>();
            Assert.Equal((true, null), await Refresh("RS"));
            // NotSame proves the ME entry was replaced by a fresh fetch rather than kept.
            Assert.NotSame(stale, _settings.CachedTrustListsForCountries["ME"]);

            // Snapshot of the cache before the failing refresh, compared with the cache
            // afterwards.
            var (countries, trustLists, stamp) = (_settings.CachedOnboardedCountries, _settings.CachedTrustListsForCountries, _settings.CacheTimestampUtc);
            // Points the gateway at a port from FreePort, where the refresh is expected to fail.
            _settings.DGCGateway.BaseAddress = $"http://localhost:{GatewayProcess.FreePort()}/";
            var (success, message) = await Refresh();
            Assert.False(success);
            Assert.NotEmpty(message);
            // The failed refresh leaves the countries, the trust lists and the timestamp as they
            // were.
            Assert.Equal((countries, trustLists, stamp), (_settings.CachedOnboardedCountries, _settings.CachedTrustListsForCountries, _settings.CacheTimestampUtc));
        }

        [Fact]
        public async Task DataProviderRefreshesOnlyWhenRequired()
        {
            var provider = ShinyHost.Resolve<IDGCDataProvider>();
            _settings.ClearCache(false);
            // Right after ClearCache a refresh is required.
            Assert.True(provider.IsRefreshRequired());
            Assert.Equal(new[] { "RS", "ME" }, await provider.GetOnboardedCountriesAsync());
            // ME is now cached and fresh. XX was never cached, so it still requires a refresh.
            Assert.False(provider.IsRefreshRequired("ME"));
            Assert.True(provider.IsRefreshRequired("XX"));

            // At 23 hours old against the 24-hour interval, the cache is fresh, so the RS trust
            // lists come from it and the stamp stays put. At 25 hours it is stale, so the rules
            // call refreshes and moves the stamp forward.
            var stamp = _settings.CacheTimestampUtc = DateTime.UtcNow.AddHours(-23);
            Assert.Equal(9, (await provider.GetTrustListsForCountryAsync("RS")).Count);
            Assert.Equal(stamp, _settings.CacheTimestampUtc);
            _settings.CacheTimestampUtc = DateTime.UtcNow.AddHours(-25);
            Assert.True(provider.IsRefreshRequired());
            Assert.Equal(2, (await provider.GetValidationRulesForCountryAsync("RS")).Count);
            Assert.True(_settings.CacheTimestampUtc > stamp);

            // On an unknown country the two getters differ: trust lists come back empty, while
            // rules come back null.
            Assert.Empty(await provider.GetTrustListsForCountryAsync("XX"));
            Assert.Null(await provider.GetValidationRulesForCountryAsync("XX"));

            // First use with the gateway unreachable: nothing cached, nothing thrown.
            _settings.ClearCache(false);
            _settings.DGCGateway.BaseAddress = $"http://localhost:{GatewayProcess.FreePort()}/";
            provider = ShinyHost.Resolve<IDGCDataProvider>();
            Assert.Empty(await provider.GetTrustListsForCountryAsync("RS"));
            Assert.Null(await provider.GetValidationRulesForCountryAsync("RS"));
        }

        /// <summary>
        /// Each sample maps to the status expected for it. Only a successful verification goes on
        /// to check rules.
        /// </summary>
        [Theory]
        [InlineData("vaccination", VerificationStatus.Success)]
        [InlineData("brokenSignature", VerificationStatus.InvalidSignature)]
        [InlineData("unknownSigner", VerificationStatus.CertificateNotMatched)]
        [InlineData("otherCountry", VerificationStatus.CertificatesNotStored)]
        public async Task VerifiesSampleCodesAgainstGatewayTrustList(string sample, VerificationStatus expected)
        {
            var result = await ShinyHost.Resolve<IDGCValidation>().VerifyAndValidateAsync(QRCode.Create(Sample(sample)), "RS");
            Assert.Equal(expected, result.VerificationStatus);
            if (result.VerificationSuccess)
                Assert.Equal(new[] { ("VR-RS-0001", true), ("TR-RS-0001", true) }, result.RulesResults.CheckedRules.Select(r => (r.Name, r.IsPassed)));
        }

        [Fact]
        public async Task ExtractsOnlyRulesSignedByUploadCertificate()
        {
            // A copy of the RS rules plus one rule from the samples. The expected result marks
            // that added rule InvalidSignature.
            var rules = new Dictionary<string, List<ValidationRule>>(await ShinyHost.Resolve<IDGCDataProvider>().GetValidationRulesForCountryAsync("RS"))
            {
                ["ruleNotUpload"] = new List<ValidationRule> { ClientFixture.Samples["ruleNotUpload"].ToObject<ValidationRule>() },
            };
            // VR-RS-0001 with its signed content altered, signer and signature kept.
            var genuine = rules["VR-RS-0001"][0];
            // Latin-1 maps each byte from 0 to 255 to one character and back, so the CMS
            // round-trips byte for byte. The replacement identifier has the same length, so only
            // the signed content changes and the signature stays the same.
            var altered = Encoding.Latin1.GetString(Convert.FromBase64String(genuine.Cms)).Replace("VR-RS-0001", "VR-RS-0009");
            rules["altered"] = new List<ValidationRule> { new ValidationRule { Cms = Convert.ToBase64String(Encoding.Latin1.GetBytes(altered)), ValidFrom = genuine.ValidFrom, ValidTo = genuine.ValidTo } };
            var extracted = await ValidationRuleExtractService.ExtractRules("RS", rules);
            // Results follow the dictionary's insertion order. Entries that fail carry a null
            // Rule.
            Assert.Equal(new[] { ("VR-RS-0001", RuleExtractionStatus.Success, "VR-RS-0001"), ("TR-RS-0001", RuleExtractionStatus.Success, "TR-RS-0001"), ("ruleNotUpload", RuleExtractionStatus.InvalidSignature, null), ("altered", RuleExtractionStatus.InvalidSignature, null) },
                extracted.Select(r => (r.Name, r.Status, r.Rule?.Identifier)));
        }

        [Fact]
        public void StorageLoadsSavedAndAddsReplacesRemoves()
        {
            // ClearCache(true) also empties the saved certificates, so the storage sees only the
            // test certificate saved next.
            _settings.ClearCache(true);
            _settings.SaveUserDGC(new UserDGCStorage(DateTime.UtcNow, Sample("test")));
            // Created after the save, so the storage starts with the certificate already in the
            // settings.
            var storage = new UserDGCStorageService();
            Assert.Equal(DGCType.Test, storage.AllSavedUserDGC.Single().DGCType);

            storage.AddUserDGC(new UserDGCStorage(DateTime.UtcNow, Sample("vaccination")));
            var again = new UserDGCStorage(DateTime.UtcNow.AddDays(1), Sample("vaccination"));
            // Adding the same QR string a second time replaces the first entry instead of adding
            // another. The list stays at two entries, with again as the last source.
            storage.AddUserDGC(again);
            Assert.Equal(new[] { DGCType.Test, DGCType.Vaccine }, storage.AllSavedUserDGC.Select(w => w.DGCType));
            Assert.Same(again, storage.AllSavedUserDGC.Last().Source);
            Assert.Equal(new[] { Sample("test"), Sample("vaccination") }, _settings.SavedUserDGCs.Select(d => d.QRString));

            // Removing again also removes it from the settings, leaving only the test certificate.
            storage.RemoveDGC(again);
            Assert.Equal(DGCType.Test, storage.AllSavedUserDGC.Single().DGCType);
            Assert.Equal(Sample("test"), _settings.SavedUserDGCs.Single().QRString);
        }

        [Theory]
        [InlineData(true, 1, true)]
        [InlineData(false, 1, false)]
        [InlineData(false, 25, true)]
        public async Task RefreshJobClearsOnNewVersionAndRefreshesStaleData(bool newVersion, int ageHours, bool refreshed)
        {
            var version = typeof(DGCRefreshDataJob).Assembly.GetName().Version.ToString(3);
            // "0.0.1" differs from the assembly's version, so the job treats the app as a new
            // version.
            _settings.CurrentVersion = newVersion ? "0.0.1" : version;
            // A country no refresh brings: only clearing the cache removes it.
            _settings.CachedTrustListsForCountries = new Dictionary<string, List<TrustList>> { ["XX"] = new List<TrustList>() };
            // With a new version at one hour old, the cache is cleared and refreshed, so XX is
            // gone and the stamp is newer. With the same version at one hour, nothing changes.
            // With the same version at 25 hours, the cache is refreshed and XX is kept.
            var stamp = _settings.CacheTimestampUtc = DateTime.UtcNow.AddHours(-ageHours);
            // ActivatorUtilities fills the job's constructor arguments from the container. The
            // default cancellation token never cancels.
            await ActivatorUtilities.CreateInstance<DGCRefreshDataJob>(ShinyHost.ServiceProvider).Run(new JobInfo(typeof(DGCRefreshDataJob), "refresh"), default);
            Assert.Equal(version, _settings.CurrentVersion);
            Assert.Equal(!newVersion, _settings.CachedTrustListsForCountries.ContainsKey("XX"));
            Assert.Equal(refreshed, _settings.CacheTimestampUtc > stamp);
        }

        [Fact]
        public async Task ConnectivityHandlerKeepsRequestsBackOffline()
        {
            // Port 0 makes the OS choose a free port. Pending shows whether any client has
            // connected.
            var gateway = new TcpListener(IPAddress.Loopback, 0);
            gateway.Start();
            _settings.DGCGateway.BaseAddress = $"http://127.0.0.1:{((IPEndPoint)gateway.LocalEndpoint).Port}/";
            _settings.ClearCache(false);
            _fixture.Connectivity.NetworkAccess = NetworkAccess.Local; // only Internet access counts
            Assert.Equal((false, "No network"), await Refresh());
            // No connection was attempted: the refresh stopped at the connectivity check.
            Assert.False(gateway.Pending());
            gateway.Stop();
            // Nothing was cached.
            Assert.Null(_settings.CachedOnboardedCountries);
        }
    }
}
