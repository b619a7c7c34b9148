// Stand-in for the phone / device host: the phone's own services behind the Xamarin.Essentials
// interfaces the app injects (network, permissions, launcher, app settings, device info).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace DeviceHost
{
    /// <summary>Internet, or none while switched off with `network off` (on the loop, which hears the change at once).</summary>
    public sealed class PhoneConnectivity : IConnectivity
    {
        bool _on = true;

        public NetworkAccess NetworkAccess => _on ? NetworkAccess.Internet : NetworkAccess.None;
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public void Switch(bool on)
        {
            if (_on == on) return;
            _on = on;
            var profiles = on ? new[] { ConnectionProfile.WiFi } : new ConnectionProfile[0];
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, profiles));
        }
    }

    /// <summary>
    /// Nothing is granted until requested; a request shows the system prompt and its answer becomes the
    /// status, kept in the data folder as a phone keeps it. After a denial the app should show a rationale.
    /// </summary>
    public sealed class PhonePermissions : IPermissions
    {
        readonly Action<Dialog> _show;
        readonly string _file;
        readonly Dictionary<string, PermissionStatus> _status;

        public PhonePermissions(Action<Dialog> show, string file)
        {
            _show = show;
            _file = file;
            _status = (File.Exists(file) ? File.ReadAllLines(file) : new string[0]).Select(l => l.Split('='))
                .ToDictionary(p => p[0], p => Enum.Parse<PermissionStatus>(p[1]));
        }

        public Task<PermissionStatus> CheckStatusAsync<T>() where T : Permissions.BasePermission, new() => Task.FromResult(Status<T>());

        public bool ShouldShowRationale<T>() where T : Permissions.BasePermission, new() =>
            _status.TryGetValue(typeof(T).Name, out var s) && s == PermissionStatus.Denied;

        public Task<PermissionStatus> RequestAsync<T>() where T : Permissions.BasePermission, new()
        {
            if (Status<T>() == PermissionStatus.Granted) return Task.FromResult(PermissionStatus.Granted);
            var answer = new TaskCompletionSource<PermissionStatus>();
            _show(new Dialog(new[] { $"Allow the app to use the {typeof(T).Name.ToLowerInvariant()}?" }, new[] { "Allow", "Deny" }, i =>
            {
                _status[typeof(T).Name] = i == 0 ? PermissionStatus.Granted : PermissionStatus.Denied;
                File.WriteAllLines(_file, _status.Select(p => $"{p.Key}={p.Value}"));
                answer.SetResult(_status[typeof(T).Name]);
            }));
            return answer.Task;
        }

        PermissionStatus Status<T>() => _status.TryGetValue(typeof(T).Name, out var s) ? s : PermissionStatus.Denied;
    }

    public sealed class PhoneLauncher : ILauncher
    {
        public Task OpenAsync(string uri) { Console.WriteLine($"[launcher] open {uri}"); return Task.CompletedTask; }
    }

    public sealed class PhoneAppInfo : IAppInfo
    {
        public void ShowSettingsUI() => Console.WriteLine("[settings] the app's settings opened");
    }

    public sealed class PhoneDeviceInfo : IDeviceInfo
    {
        public DevicePlatform Platform => DevicePlatform.Android;
    }
}
