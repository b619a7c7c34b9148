// Stand-in for Xamarin.Essentials.Interfaces (not served): the interfaces this code base injects,
// holding only the members it calls, over the served Xamarin.Essentials types.
using System;
using System.Threading.Tasks;
using static Xamarin.Essentials.Permissions;

namespace Xamarin.Essentials.Interfaces
{
    public interface IAppInfo
    {
        void ShowSettingsUI();
    }

    public interface IConnectivity
    {
        NetworkAccess NetworkAccess { get; }

        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    public interface IDeviceInfo
    {
        DevicePlatform Platform { get; }
    }

    public interface ILauncher
    {
        Task OpenAsync(string uri);
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new();

        Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new();

        bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new();
    }
}
