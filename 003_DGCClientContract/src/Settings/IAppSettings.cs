/*
 * Exposes read-only app configuration: general info plus the gateway settings.
 */
using DGC.Contract.Settings.Model;

namespace DGC.Client.Contract.Settings
{
    public interface IAppSettings
    {
        ConfigurationInfo Info { get; }

        DGCGatewayConfiguration DGCGateway { get; }
    }
}
