// The verifier's jobs (issue 7: 1–11), one test each, on the device started as the start command starts it.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using DGC.Client.Mobile.ViewModel;
using DGC.Tests.Shared;
using Xunit;

namespace DGC.Device.Tests
{
    /// <summary>
    /// IClassFixture gives every test in this class one gateway, which is disposed after the last
    /// test.
    /// </summary>
    public class VerifierJobsTests : IClassFixture<GatewayProcess>
    {
        static readonly JsonNode Samples = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "samples.json")));
        /// <summary>
        /// Three-part version, as the help page shows it.
        /// </summary>
        static readonly string Version = typeof(AppType).Assembly.GetName().Version.ToString(3);
        /// <summary>
        /// Path of the secure settings store, relative to the device's data folder. The trust lists
        /// are read back from it.
        /// </summary>
        const string Cache = "secure/DGC.Client.Mobile.UI.Settings.UserSettings.SecureUserSettings.json";
        /// <summary>
        /// Banner expected when a scanned text is not a certificate code.
        /// </summary>
        const string NotDGC = "Детектовани QR код не представља ЕУ Дигитални зелени сертификат";
        readonly GatewayProcess _gateway;

        public VerifierJobsTests(GatewayProcess gateway) => _gateway = gateway;

        /// <summary>Fills the data folder as an earlier run would: this file with this text.</summary>
        static Action<string> Stored(string file, string text) => folder =>
        {
            // Creates the parent folders first, because file may include subfolders.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file)));
            File.WriteAllText(Path.Combine(folder, file), text);
        };

        /// <summary>The stores of an earlier run of this version whose cache, from cachedUtc, holds country ZZ only.</summary>
        static Action<string> Cached(string version, DateTime cachedUtc) => folder =>
        {
            Stored("settings/DGC.Client.Mobile.UI.Settings.UserSettings.UserSettings.json", $"{{\"CurrentVersion\":\"{version}\"}}")(folder);
            // For example, Cached("0.9.0", now) writes CurrentVersion 0.9.0 and a cache stamped
            // now that holds ZZ with empty trust lists and rules. The doubled braces produce
            // literal braces in the interpolated JSON, and "o" writes the round-trip date format.
            Stored(Cache, $"{{\"CacheTimestampUtc\":\"{cachedUtc:o}\",\"CachedTrustListsForCountries\":{{\"ZZ\":[]}},\"CachedValidationRulesForCountries\":{{\"ZZ\":{{}}}}}}")(folder);
        };

        /// <summary>
        /// Grants the camera in advance, so scanning opens without the permission prompt.
        /// </summary>
        static readonly Action<string> CameraAllowed = Stored("permissions.txt", "Camera=Granted");

        /// <summary>The verifier's main page once the start's data refresh is over.</summary>
        static bool Ready(string shown) => shown.StartsWith("=== VMainPage") && !shown.Contains("(refreshing)");

        DeviceDriver Verifier(Action<string> prepare = null)
        {
            var device = new DeviceDriver("verifier", _gateway.Address, prepare: prepare);
            // Waits until the main page appears without "(refreshing)", so the data refresh at
            // start has ended.
            device.WaitFor(Ready);
            return device;
        }

        /// <summary>Started with the camera allowed, Скенирање tapped: the scanner.</summary>
        DeviceDriver Scanner()
        {
            var device = Verifier(CameraAllowed);
            // Taps item 2 on the main page and waits for the scanner page.
            Steps(device, "2", "Верификација");
            return device;
        }

        /// <summary>Types each line and waits for the text after it (line, text, line, text…); returns what showed it last.</summary>
        static string Steps(DeviceDriver device, params string[] linesAndTexts)
        {
            // Arguments alternate between a line to type and a text to wait for. The result is the
            // screen matching the last text, or null when none are given.
            string shown = null;
            for (var i = 0; i < linesAndTexts.Length; i += 2)
            {
                device.Send(linesAndTexts[i]);
                shown = device.WaitFor(linesAndTexts[i + 1]);
            }
            return shown;
        }

        static string Scan(DeviceDriver device, string sample, params string[] shows)
        {
            device.Send($"scan {Samples[sample]}");
            return device.WaitFor(shows);
        }

        /// <summary>
        /// Reads the store file again on each call, so it sees what the device has written since.
        /// </summary>
        static JsonNode TrustLists(DeviceDriver device) => JsonNode.Parse(File.ReadAllText(Path.Combine(device.DataFolder, Cache)))["CachedTrustListsForCountries"];

        [Fact]
        public void Job1_StartClearsTheCacheOfAnotherVersionAndFetches()
        {
            using var device = new DeviceDriver("verifier", _gateway.Address, prepare: Cached("0.9.0", DateTime.UtcNow));
            var screen = device.WaitFor(Ready);
            foreach (var text in new[] { "Добро дошли у апликацију Очитај ЕУ ДЗС", "] ic_help", "] Скенирање", "] Политика приватности" })
                Assert.Contains(text, screen);
            // The 0.9.0 cache was cleared at start: ZZ is gone and only the fetched RS remains.
            Assert.Equal("RS", Assert.Single(TrustLists(device).AsObject()).Key);
            Assert.NotEmpty(TrustLists(device)["RS"].AsArray());
        }

        [Fact]
        public void Job2_PullFetchesAgainAndTellsWhenItCannot()
        {
            // A timestamp from 2000 is stale, so going offline brings up the expired-data popup.
            using var device = new DeviceDriver("verifier", _gateway.Address, prepare: Cached(Version, new DateTime(2000, 1, 1)));
            // Sequence: offline, dismiss the warning; a pull fails and its message is dismissed;
            // the network comes back.
            Steps(device, "network off", "=== ExpiredWarningPopup", "1", "=== VMainPage",
                "pull", "Неуспешно освежавање података.", "1", "=== VMainPage", "network on", "=== VMainPage");
            // Back online, the pull succeeds and RS trust lists are stored.
            device.Send("pull");
            device.WaitFor(Ready);
            Assert.NotEmpty(TrustLists(device)["RS"].AsArray());
        }

        [Fact]
        public void Job3_StartedOfflineWithStaleDataWarns()
        {
            using var device = new DeviceDriver("verifier", _gateway.Address, prepare: Cached(Version, new DateTime(2000, 1, 1)));
            var popup = Steps(device, "network off", "Правила су можда застарела.");
            Assert.StartsWith("=== ExpiredWarningPopup", popup);
            Assert.DoesNotContain("Неуспешно", popup); // warned for being offline, no refresh tried
        }

        [Fact]
        public void Job4_ScanningAsksForTheCameraAndOffersTheSettingsWhenDenied()
        {
            using var device = Verifier();
            // Prompt, then a denial brings the no-permission message, and "1" opens the settings.
            // The second attempt allows the camera and reaches the scanner.
            Steps(device, "2", "Камера нам је потребна", "1", "Allow", "2", "Апликација нема дозволу", "1", "[settings]",
                "2", "Камера нам је потребна", "1", "Allow", "1", "Верификација");
        }

        [Fact]
        public void Job5_ANonHC1CodeShowsABannerForTwoSeconds()
        {
            using var device = Scanner();
            Steps(device, "scan hello", NotDGC);
            var shown = Stopwatch.StartNew();
            // The banner counts as gone once a scanner screen no longer contains it. More than 1.5
            // seconds must have passed, a margin below the two seconds.
            device.WaitFor(s => s.StartsWith("=== QRScannerPage") && !s.Contains(NotDGC));
            Assert.True(shown.Elapsed > TimeSpan.FromSeconds(1.5));
            // A second text that is not a certificate brings the banner back.
            Steps(device, "scan hello again", NotDGC);
        }

        [Fact]
        public void Job6_AnHC1TextThatDoesNotDecodeShowsTheFormatBanner()
        {
            using var device = Scanner();
            Steps(device, "scan HC1:XYZ", "ЕУ Дигитални зелени сертификат - формат није исправан.");
        }

        [Fact]
        public void Job7_AValidCertificateShowsItsHolderDetailsAndQRImage()
        {
            using var device = Scanner();
            var page = Scan(device, "vaccination", "=== ValidationPage", "Валидан сертификат");
            foreach (var text in new[] { "ic_close\n(image)\n", "Марко Петровић", "17/05/1990", "URN:UVCI:01:RS:GW0000000001", "Number in a series of doses · 2", "Date of vaccination · 10/06/2021" })
                Assert.Contains(text, page);
        }

        // The rules run in CertLogicEvaluator's web view (certlogic-js in Jint): VR-RS-0001 wants a complete series.
        [Fact]
        public void Job8_ACertificateFailingARuleShowsTheRule()
        {
            using var device = Scanner();
            // Expects the failure message and the rule's identifier.
            Scan(device, "failsRule", "Невалидан сертификат", "Валидација није успела.", "Серија вакцинације мора бити завршена", "(Правило: VR-RS-0001)");
        }

        [Fact]
        public void Job9_ABrokenSignatureOrAnUnknownSignerShowsTheReason()
        {
            using var device = Scanner();
            Scan(device, "brokenSignature", "Невалидан сертификат", "(Потпис није исправан)");
            // Dismissing the result returns to the scanner before the second sample is scanned.
            Steps(device, "1", "=== QRScannerPage");
            Scan(device, "unknownSigner", "Невалидан сертификат", "(Није пронађен одговарајући сертификат");
        }

        [Fact]
        public void Job10_BackFromTheResultScansAgain()
        {
            using var device = Scanner();
            Scan(device, "vaccination", "=== ValidationPage");
            foreach (var back in new[] { "1", "back" }) // ic_close, the phone's back key
            {
                // Both the close button and the back key return to the scanner, and each time a
                // new scan opens a result again.
                Steps(device, back, "=== QRScannerPage");
                Scan(device, "vaccination", "=== ValidationPage");
            }
        }

        [Fact]
        public void Job11_HelpShowsTheVersionOpensThePrivacyPolicyAndCloses()
        {
            using var device = Verifier(CameraAllowed);
            var about = $"О апликацији (v{Version})";
            // Help shows the version, "2" opens the privacy policy and "3" closes. On the main
            // page "3" opens the policy directly. After going to the scanner, help reached from
            // there returns to the scanner.
            Steps(device, "1", about, "2", "[launcher] open https://www.euprava.gov.rs/PolitikaPrivatnostiProveriEUDZS", "3", "=== VMainPage",
                "3", "[launcher] open https://www.euprava.gov.rs/PolitikaPrivatnostiProveriEUDZS", "2", "=== QRScannerPage",
                "2", about, "2", "[launcher] open", "3", "=== QRScannerPage");
        }
    }
}
