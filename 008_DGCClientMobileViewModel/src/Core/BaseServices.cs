/*
 * Bundles the navigation, dialog, connectivity, settings, permission, launcher and device services
 * a view model uses into one object. ViewModelBase then takes a single constructor argument and
 * reaches each service through its Services field. The constructor only stores its arguments, and
 * every property is get-only, so the set of services is fixed for the object's lifetime.
 */
using DGC.Client.Contract.Settings;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using Shiny.Net;
using Xamarin.Essentials.Interfaces;

namespace DGC.Client.Mobile.ViewModel.Core
{
    public class BaseServices
    {
        /// <summary>
        /// Arguments are stored without null checks, so a null service is noticed only when a view
        /// model first calls into it.
        /// </summary>
        public BaseServices(INavigationService navigationService,
            IConnectivity connectivity,
            IDialogService dialogService,
            IPageDialogService pageDialogService,
            IAppSettings appSettings,
            ISecureUserSettings secureUserSettings,
            IUserSettings userSettings,
            ISessionSettings sessionSettings,
            ILauncher launcher,
            IPermissions permissions,
            IAppInfo appInfo,
            IDeviceInfo deviceInfo)
        {
            NavigationService = navigationService;
            Connectivity = connectivity;
            DialogService = dialogService;
            PageDialogService = pageDialogService;
            AppSettings = appSettings;
            SecureUserSettings = secureUserSettings;
            UserSettings = userSettings;
            SessionSettings = sessionSettings;
            LauncherService = launcher;
            // Permissions, DeviceInfo, UserSettings and PageDialogService are used together by
            // ViewModelBase.CheckPermissionAsync.
            Permissions = permissions;
            AppInfo = appInfo;
            DeviceInfo = deviceInfo;
        }

        public INavigationService NavigationService { get; }
        public IConnectivity Connectivity { get; }
        public IDialogService DialogService { get; }
        public IPageDialogService PageDialogService { get; }
        public IAppSettings AppSettings { get; }
        public ISecureUserSettings SecureUserSettings { get; }
        public IUserSettings UserSettings { get; }
        public ISessionSettings SessionSettings { get; }
        /// <summary>
        /// Exposed as LauncherService, not Launcher, though it holds the ILauncher argument.
        /// </summary>
        public ILauncher LauncherService { get; }
        public IPermissions Permissions { get; }
        public IAppInfo AppInfo { get; }
        public IDeviceInfo DeviceInfo { get; }
    }
}
