/*
 * Registers Xamarin.Essentials implementations behind their interfaces, so app info, connectivity,
 * device info, launcher and permission checks are resolved through the container instead of the
 * static classes.
 */
namespace DGC.Client.Mobile.UI.Modules
{
    using Microsoft.Extensions.DependencyInjection;
    using Polly;
    using Polly.Extensions.Http;
    using Shiny;
    using Xamarin.Essentials;
    using Xamarin.Essentials.Implementation;
    using Xamarin.Essentials.Interfaces;

    /// <summary>
    /// A Shiny module.
    /// </summary>
    public class EssentialsModule : ShinyModule
    {
        public override void Register(IServiceCollection services)
        {
            // Each is transient, so every resolve creates a new implementation object.
            services.AddTransient<IAppInfo, AppInfoImplementation>();
            services.AddTransient<IConnectivity, ConnectivityImplementation>();
            services.AddTransient<IDeviceInfo, DeviceInfoImplementation>();
            services.AddTransient<ILauncher, LauncherImplementation>();
            services.AddTransient<IPermissions, PermissionsImplementation>();
        }
    }
}
