using System.IO;
using System.Text.Json.Nodes;
using DGC.Tests.Shared;
using Xunit;

namespace DGC.Device.Tests
{
    public class DeviceTests : IClassFixture<GatewayProcess>
    {
        readonly GatewayProcess _gateway;

        public DeviceTests(GatewayProcess gateway) => _gateway = gateway;

        [Fact]
        public void VerifierStartsReadiesCertLogicAndStoresTheGatewayData()
        {
            using var device = new DeviceDriver("verifier", _gateway.Address);
            device.WaitFor("[webview] invokeCSharpAction(ready)");
            var screen = device.WaitFor(shown => shown.StartsWith("=== VMainPage") && !shown.Contains("(refreshing)"));
            foreach (var text in new[] { "Очитај ЕУ ДЗС", "Добро дошли у апликацију Очитај ЕУ ДЗС", "] ic_help", "] Скенирање", "] Политика приватности" })
                Assert.Contains(text, screen);
            var cache = JsonNode.Parse(File.ReadAllText(Path.Combine(device.DataFolder, "secure", "DGC.Client.Mobile.UI.Settings.UserSettings.SecureUserSettings.json")));
            Assert.NotEmpty(cache["CachedTrustListsForCountries"]["RS"].AsArray());
            Assert.NotEmpty(cache["CachedValidationRulesForCountries"]["RS"].AsObject());
            Assert.NotEmpty(cache["CachedValueSets"].AsArray());
        }

        [Fact]
        public void WalletStartsOnTheWelcomePanelWithNothingSaved()
        {
            using var device = new DeviceDriver("wallet", _gateway.Address);
            device.WaitFor("=== WMainPage", "ДОДАЈТЕ СЕРТИФИКАТ");
        }
    }
}
