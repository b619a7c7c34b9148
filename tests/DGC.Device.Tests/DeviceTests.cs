using DGC.Tests.Shared;
using Xunit;

namespace DGC.Device.Tests
{
    public class DeviceTests : IClassFixture<GatewayProcess>
    {
        readonly GatewayProcess _gateway;

        public DeviceTests(GatewayProcess gateway) => _gateway = gateway;

        [Fact]
        public void WalletStartsOnTheWelcomePanelWithNothingSaved()
        {
            using var device = new DeviceDriver("wallet", _gateway.Address);
            device.WaitFor("=== WMainPage", "ДОДАЈТЕ СЕРТИФИКАТ");
        }
    }
}
