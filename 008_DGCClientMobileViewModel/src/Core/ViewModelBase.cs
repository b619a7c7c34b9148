/*
 * Base view model that forwards Prism page and application lifecycle callbacks to overridable
 * protected methods and adds reactive navigation and permission helpers. The constructor builds
 * NavigateCommand and GoBackCommand. Both are disabled while either one is running or while IsBusy
 * is true, because IsNavigating is fed from their IsExecuting streams. IsOnline follows the
 * connectivity service's internet status. Subscriptions are collected in Disposables, which
 * Prism's Destroy call disposes after the subclass's Destroy override runs.
 */
using DGC.Client.Mobile.Contract.Navigation;
using Prism.AppModel;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Shiny.Net;
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;
using Xamarin.Essentials.Interfaces;
using System.Collections.Generic;

namespace DGC.Client.Mobile.ViewModel.Core
{
    public abstract class ViewModelBase :
        ReactiveObject,
        IApplicationLifecycleAware,
        IConfirmNavigation,
        IConfirmNavigationAsync,
        IDestructible,
        IInitialize,
        IInitializeAsync,
        INavigationAware,
        INavigatedAware,
        IPageLifecycleAware
    {
        protected readonly BaseServices Services;

        protected ViewModelBase(BaseServices baseServices)
        {
            Version = Assembly.GetAssembly(typeof(ViewModelBase)).GetName().Version.ToString(3);

            Services = baseServices;

            Disposables = new CompositeDisposable();

            // Either command may start only when nothing is navigating and IsBusy is false. A
            // running back navigation therefore also disables forward navigation, and the reverse.
            var canNavigate = this.WhenAnyValue(vm => vm.IsNavigating, vm => vm.IsBusy,
                (isNavigating, isBusy) => !isNavigating && !isBusy);

            // The cancellation token ReactiveUI supplies is discarded, so a started navigation
            // cannot be cancelled through the command.
            NavigateCommand = ReactiveCommand.CreateFromTask<NavigationRequest, NavigationState>(
                (request, _) => HandleNavigationRequest(request),
                canNavigate);

            GoBackCommand = ReactiveCommand.CreateFromTask<NavigationRequest, NavigationState>(
                                        (request, _) => HandleGoBackRequest(request),
                                        canNavigate);

            // IsOnline holds the default false until the connectivity observable first emits.
            Services.Connectivity
                .WhenInternetStatusChanged()
                .ToPropertyEx(this, x => x.IsOnline)
                .DisposeWith(Disposables);

            // The two IsExecuting streams are merged, so IsNavigating takes the latest value
            // emitted by either command.
            this.WhenAnyObservable(x => x.NavigateCommand.IsExecuting,
                x => x.GoBackCommand.IsExecuting)
                .ToPropertyEx(this, x => x.IsNavigating)
                .DisposeWith(Disposables);
        }

        public string Version { get; }

        [Reactive]
        public string Title { get; set; }

        [ObservableAsProperty]
        public bool IsOnline { get; private set; }

        [ObservableAsProperty]
        public bool IsBusy { get; private set; }

        [ObservableAsProperty]
        public bool IsNavigating { get; private set; }

        public ReactiveCommand<NavigationRequest, NavigationState> NavigateCommand { get; }
        public ReactiveCommand<NavigationRequest, NavigationState> GoBackCommand { get; }

        /// <summary>
        /// Disposed and set to null in Destroy, so subclasses must add subscriptions before that
        /// point.
        /// </summary>
        protected CompositeDisposable Disposables { get; private set; }

        /// <summary>
        /// Maps Prism's result to NavigationState: an exception gives Error, otherwise
        /// result.Success gives Success or Cancelled. A request of any other type gives Error
        /// without navigating.
        /// </summary>
        protected virtual async Task<NavigationState> HandleNavigationRequest(NavigationRequest navigationRequest)
        {
            if (navigationRequest is NavigateToRequest request)
            {
                var result = await Services.NavigationService.NavigateAsync(
                                            request.Uri,
                                            request.Parameters,
                                            request.IsModalNavigation,
                                            request.Animated);

                if (result.Exception != null)
                {
                    return NavigationState.Error;
                }

                return result.Success
                    ? NavigationState.Success
                    : NavigationState.Cancelled;
            }

            return NavigationState.Error;
        }

        protected virtual async Task<NavigationState> HandleGoBackRequest(NavigationRequest navigationRequest)
        {
            if (navigationRequest is GoBackRequest request)
            {
                // ToRoot calls GoBackToRootAsync, which takes only the parameters, so
                // IsModalNavigation and Animated are not used on that path. Any other GoBackType
                // pops one page.
                var result = request.Type == Prism.Navigation.Xaml.GoBackType.ToRoot
                    ? await Services.NavigationService.GoBackToRootAsync(request.Parameters)
                    : await Services.NavigationService.GoBackAsync(request.Parameters,
                                                request.IsModalNavigation,
                                                request.Animated);

                if (result.Exception != null)
                {
                    return NavigationState.Error;
                }

                return result.Success
                    ? NavigationState.Success
                    : NavigationState.Cancelled;
            }
            return NavigationState.Error;
        }

        /// <summary>
        /// Each explicit interface member forwards to a protected virtual of the same name, so
        /// subclasses override hooks without reimplementing the Prism interfaces.
        /// </summary>
        void IApplicationLifecycleAware.OnResume() => OnResume();
        protected virtual void OnResume() { }

        void IApplicationLifecycleAware.OnSleep() => OnSleep();
        protected virtual void OnSleep() { }

        bool IConfirmNavigation.CanNavigate(INavigationParameters parameters) => CanNavigate(parameters);
        /// <summary>
        /// Both defaults allow navigation; a subclass overrides either one to refuse it.
        /// </summary>
        protected virtual bool CanNavigate(INavigationParameters parameters) => true;

        Task<bool> IConfirmNavigationAsync.CanNavigateAsync(INavigationParameters parameters) => CanNavigateAsync(parameters);
        protected virtual Task<bool> CanNavigateAsync(INavigationParameters parameters) => Task.FromResult(true);

        /// <summary>
        /// Subclass cleanup runs first, while Disposables is still alive; then the IsOnline and
        /// IsNavigating subscriptions and anything else added are disposed.
        /// </summary>
        void IDestructible.Destroy()
        {
            Destroy();

            Disposables.Dispose();
            Disposables = null;
        }
        protected virtual void Destroy() { }

        void IInitialize.Initialize(INavigationParameters parameters) => Initialize(parameters);
        protected virtual void Initialize(INavigationParameters parameters) { }

        Task IInitializeAsync.InitializeAsync(INavigationParameters parameters) => InitializeAsync(parameters);
        protected virtual Task InitializeAsync(INavigationParameters parameters) => Task.CompletedTask;

        void INavigatedAware.OnNavigatedTo(INavigationParameters parameters) => OnNavigatedTo(parameters);
        protected virtual void OnNavigatedTo(INavigationParameters parameters) { }

        void INavigatedAware.OnNavigatedFrom(INavigationParameters navParam) => OnNavigatedFrom(navParam);
        protected virtual void OnNavigatedFrom(INavigationParameters navParam) { }

        void IPageLifecycleAware.OnAppearing() => OnAppearing();
        protected virtual void OnAppearing() { }

        void IPageLifecycleAware.OnDisappearing() => OnDisappearing();
        protected virtual void OnDisappearing() { }


        /// <summary>
        /// Returns whether permission T is granted. With request false it only reads the status.
        /// Otherwise, if the permission is not yet granted on Android, message is shown before the
        /// system prompt when the OS asks for a rationale, or the first time T is requested as
        /// recorded in UserSettings.PermissionsAsked. Other platforms go straight to RequestAsync.
        /// </summary>
        protected async Task<bool> CheckPermissionAsync<T>(string message = null,
            bool request = true) where T : BasePlatformPermission, new()
        {
            var status = await Services.Permissions.CheckStatusAsync<T>();
            if (!request)
            {
                return status == PermissionStatus.Granted;
            }

            if (status != PermissionStatus.Granted)
            {
                var permissionsAsked = Services.UserSettings.PermissionsAsked ?? new Dictionary<string, bool>();

                if (Services.DeviceInfo.Platform == DevicePlatform.Android)
                {
                    if (Services.Permissions.ShouldShowRationale<T>())
                    {
                        await Services.PageDialogService.DisplayAlertAsync("Инфо", message, "OK");
                    }
                    else
                    {
                        // Keyed by the type's full name. Once the flag is stored as true, later
                        // Android requests without a rationale skip the alert and go straight to
                        // the system request.
                        if (!permissionsAsked.ContainsKey(typeof(T).ToString()) || !permissionsAsked[typeof(T).ToString()])
                        {
                            await Services.PageDialogService.DisplayAlertAsync("Инфо", message, "OK");
                            permissionsAsked[typeof(T).ToString()] = true;
                            Services.UserSettings.PermissionsAsked = null;
                            Services.UserSettings.PermissionsAsked = permissionsAsked;
                        }
                    }
                }

                // Any status other than Granted after the request returns false.
                status = await Services.Permissions.RequestAsync<T>();
                if (status != PermissionStatus.Granted)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
