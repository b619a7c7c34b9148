// Stand-in for Xamarin.Essentials.Interfaces (not served): the implementations EssentialsModule
// registers, each forwarding to the served Xamarin.Essentials static class of the same name.
using System;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;
using static Xamarin.Essentials.Permissions;

namespace Xamarin.Essentials.Implementation
{
    /// <summary>
    /// Each class here holds only the members shown, while the Xamarin.Essentials.Interfaces
    /// implementations forward every member of their static class.
    /// </summary>
    public class AppInfoImplementation : IAppInfo
    {
        public void ShowSettingsUI() => AppInfo.ShowSettingsUI();
    }

    public class ConnectivityImplementation : IConnectivity
    {
        public NetworkAccess NetworkAccess => Connectivity.NetworkAccess;

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add => Connectivity.ConnectivityChanged += value;
            remove => Connectivity.ConnectivityChanged -= value;
        }
    }

    public class DeviceInfoImplementation : IDeviceInfo
    {
        public DevicePlatform Platform => DeviceInfo.Platform;
    }

    public class LauncherImplementation : ILauncher
    {
        public Task OpenAsync(string uri) => Launcher.OpenAsync(uri);
    }

    public class PermissionsImplementation : IPermissions
    {
        public Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            Permissions.CheckStatusAsync<TPermission>();

        public Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            Permissions.RequestAsync<TPermission>();

        public bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new() =>
            Permissions.ShouldShowRationale<TPermission>();
    }
}
