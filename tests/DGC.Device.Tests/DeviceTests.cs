using System;
using System.IO;
using System.Text.Json.Nodes;
using DGC.Tests.Shared;
using Xunit;

namespace DGC.Device.Tests
{
    public class DeviceTests : IClassFixture<GatewayProcess>
    {
        static readonly JsonNode Samples = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "samples.json")));
        readonly GatewayProcess _gateway;

        public DeviceTests(GatewayProcess gateway) => _gateway = gateway;

        /// <summary>The verifier's main page once the start's data refresh is over.</summary>
        static bool VerifierReady(string shown) => shown.StartsWith("=== VMainPage") && !shown.Contains("(refreshing)");

        [Fact]
        public void VerifierStartsReadiesCertLogicAndStoresTheGatewayData()
        {
            using var device = new DeviceDriver("verifier", _gateway.Address);
            device.WaitFor("[webview] invokeCSharpAction(ready)");
            var screen = device.WaitFor(VerifierReady);
            foreach (var text in new[] { "Очитај ЕУ ДЗС", "Добро дошли у апликацију Очитај ЕУ ДЗС", "] ic_help", "] Скенирање", "] Политика приватности" })
                Assert.Contains(text, screen);
            var cache = JsonNode.Parse(File.ReadAllText(Path.Combine(device.DataFolder, "secure", "DGC.Client.Mobile.UI.Settings.UserSettings.SecureUserSettings.json")));
            Assert.NotEmpty(cache["CachedTrustListsForCountries"]["RS"].AsArray());
            Assert.NotEmpty(cache["CachedValidationRulesForCountries"]["RS"].AsObject());
            Assert.NotEmpty(cache["CachedValueSets"].AsArray());
        }

        // The rules run in CertLogicEvaluator's web view (certlogic-js in Jint): VR-RS-0001 wants a complete series.
        [Fact]
        public void CertLogicPassesTheCompleteSeriesAndFailsTheFirstDose()
        {
            using var device = new DeviceDriver("verifier", _gateway.Address);
            device.WaitFor(VerifierReady);
            foreach (var (line, shows) in new[] { ("2", "Камера нам је потребна"), ("1", "Allow"), ("1", "=== QRScannerPage") })
            {
                device.Send(line);
                device.WaitFor(shows);
            }
            device.Send($"scan {Samples["vaccination"]}");
            device.WaitFor("=== ValidationPage", "Валидан сертификат");
            device.Send("1"); // ic_close
            device.WaitFor("=== QRScannerPage");
            device.Send($"scan {Samples["failsRule"]}");
            device.WaitFor("=== ValidationPage", "Невалидан сертификат", "Валидација није успела.", "(Правило: VR-RS-0001)");
        }
    }
}
