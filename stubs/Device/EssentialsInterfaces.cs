// Stand-in for the phone / device host: TEMPORARY copy of the shapes of Xamarin.Essentials.Interfaces
// that the device implements (only the members the app calls). Delete this file and reference
// stubs/Xamarin.Essentials.Interfaces once that stand-in lands.
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Xamarin.Essentials.Interfaces
{
    public interface IConnectivity
    {
        NetworkAccess NetworkAccess { get; }
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : Permissions.BasePermission, new();
        Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : Permissions.BasePermission, new();
        bool ShouldShowRationale<TPermission>() where TPermission : Permissions.BasePermission, new();
    }

    public interface ILauncher { Task OpenAsync(string uri); }

    public interface IAppInfo { void ShowSettingsUI(); }

    public interface IDeviceInfo { DevicePlatform Platform { get; } }
}
