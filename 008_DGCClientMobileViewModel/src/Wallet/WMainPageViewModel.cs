/*
 * Wallet home page logic: lists the user's saved certificates newest first and lets the user
 * preview them, delete them or scan new ones. Deletion is a round trip. DeleteDGC remembers the
 * certificate in toDelete and opens ConfirmationPopup, and OnNavigatedTo acts on the "confirmed"
 * flag the popup sends back. Each arrival also initializes the rule evaluator and handles version
 * changes and data refresh as the verifier page does. Every navigation command is disabled through
 * CanNavigate while one is in progress.
 */
using DGC.Client.Mobile.ViewModel.Core;
using DGC.Contract;
using DGC.Contract.Model;
using Prism.Commands;
using Prism.Navigation;
using ReactiveUI.Fody.Helpers;
using Shiny;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;

namespace DGC.Client.Mobile.ViewModel.Wallet
{
    public class WMainPageViewModel : ViewModelBase
    {
        public const string PrivacyPolicyURL = "http://www.euprava.gov.rs/PolitikaPrivatnostiMojEUDZS";

        /// <summary>
        /// Static, so every instance shares it. Only the first arrival in the process checks for a
        /// refresh regardless of the cache state.
        /// </summary>
        private static bool firstNavigatedTo = true;

        private readonly IDGCDataProvider _dgcDataProvider;
        private bool _refreshing;

        public ICommand NavigateScannerCommand { get; }
        public ICommand PreviewDGCCommand { get; }
        public ICommand DeleteDGCCommand { get; }
        public ICommand TermsConditionsCommand { get; }
        public ICommand ManualsCommand { get; }
        public ICommand RefreshCommand { get; }

        [Reactive] public bool CanNavigate { get; set; }
        [Reactive] public bool IsRefreshing { get; set; }
        [Reactive] public bool CertificatesExist { get; set; }

        [Reactive] public List<UserDGCWrapper> UserCertificates { get; set; }

        /// <summary>
        /// Set only by DeleteDGC and cleared on the next arrival, so a "confirmed" flag is acted on
        /// only after a delete was requested from this page.
        /// </summary>
        private UserDGCStorage toDelete;

        public WMainPageViewModel(BaseServices baseServices, IDGCDataProvider dgcDataProvider) : base(baseServices)
        {
            CanNavigate = true;
            _refreshing = false;
            Title = "Wallet Main Page";
            NavigateScannerCommand = new DelegateCommand(async () => await NavigateScanner()).ObservesCanExecute(() => CanNavigate);
            PreviewDGCCommand = new DelegateCommand<UserDGCWrapper>(async i => await NavigateDGCPreview(i)).ObservesCanExecute(() => CanNavigate);
            DeleteDGCCommand = new DelegateCommand<UserDGCWrapper>(DeleteDGC).ObservesCanExecute(() => CanNavigate);
            TermsConditionsCommand = new DelegateCommand(async () => await NavigateToTermsAndConditions()).ObservesCanExecute(() => CanNavigate);
            ManualsCommand = new DelegateCommand(async () => await NavigateToManuals()).ObservesCanExecute(() => CanNavigate);
            // Left ungated; _refreshing in RefreshData drops calls made while a refresh is
            // running.
            RefreshCommand = new DelegateCommand(async () => await RefreshData(false));

            _dgcDataProvider = dgcDataProvider;
        }

        private async Task NavigateToManuals()
        {
            try
            {
                CanNavigate = false;
                var navParam = new NavigationParameters()
                {
                    { "privacyurl", PrivacyPolicyURL }
                };
                await Services.NavigationService.NavigateAsync("WManualsPage", navParam);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        private async Task NavigateToTermsAndConditions()
        {
            try
            {
                CanNavigate = false;
                await Services.LauncherService.OpenAsync(PrivacyPolicyURL);
            }
            finally
            {
                CanNavigate = true;
            }
        }
        /// <summary>
        /// Same flow as on the verifier page. When isManual is true the method raises IsRefreshing,
        /// an empty cache blocks navigation for the duration, and any exception is swallowed. The
        /// finally resets all three flags before the still-due check may open ExpiredWarningPopup
        /// with the failure text.
        /// </summary>
        private async Task RefreshData(bool isManual)
        {
            if (_refreshing)
            {
                return;
            }

            _refreshing = true;

            try
            {
                if (isManual)
                {
                    IsRefreshing = true;
                }

                if (Services.SecureUserSettings.IsCacheEmpty())
                {
                    CanNavigate = false;
                }

                await _dgcDataProvider.RefreshData();
            }
            catch
            {
            }
            finally
            {
                CanNavigate = true;
                IsRefreshing = false;
                _refreshing = false;
            }

            var expired = _dgcDataProvider.IsRefreshRequired();

            if (expired)
            {
                var p = new NavigationParameters()
                {
                    { "showexpired", "" },
                    { "info", "Неуспешно освежавање података." }
                };
                await Services.NavigationService.NavigateAsync("ExpiredWarningPopup", p);
            }
        }

        protected async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            var evaluator = ShinyHost.Resolve<ICertLogicEvaluator>();
            await evaluator.InitializeAsync();

            // Three cases. With no pending delete or no bool flag, the list reloads once. When
            // confirmed is true, the certificate is removed and the list reloads twice, here and
            // below. When confirmed is false, the reload is skipped because the list is unchanged.
            bool refresh = true;

            // A "confirmed" value that is not a bool is ignored, as if it were absent.
            if (toDelete is not null && parameters.ContainsKey("confirmed") && parameters["confirmed"] is bool)
            {
                bool delete = (bool)parameters["confirmed"];
                if (delete)
                {
                    var storage = ShinyHost.Resolve<IUserDGCStorageService>();
                    storage.RemoveDGC(toDelete);
                    reloadCertificates();
                }
                else
                    refresh = false;
            }

            // Cleared in every case, so a later arrival from another page cannot act on an old
            // delete request.
            toDelete = null;

            // Runs before the cache check below, so a cache it clears can be seen there.
            CheckVersion();
            if (refresh)
                reloadCertificates();

            if (firstNavigatedTo || Services.SecureUserSettings.IsCacheEmpty())
            {
                firstNavigatedTo = false;
                await RefreshIfNecessary();
            }
        }

        private async Task RefreshIfNecessary()
        {
            var expired = _dgcDataProvider.IsRefreshRequired();

            if (expired)
            {
                // When offline, no refresh is attempted; the popup opens with only the expired
                // flag and no info items.
                if (!IsOnline)
                {
                    var p = new NavigationParameters()
                    {
                        { "showexpired", "" },
                    };
                    await Services.NavigationService.NavigateAsync("ExpiredWarningPopup", p);
                }
                else
                {
                    await RefreshData(true);
                }
            }
        }

        private void CheckVersion()
        {
            string currentVersion = Version;
            // A changed or first-ever version clears the secure cache, with the flag true only
            // when no version was stored. It then stores Version, so the clearing happens once per
            // version.
            if (Services.UserSettings.CurrentVersion != currentVersion)
            {
                Services.SecureUserSettings.ClearCache(String.IsNullOrEmpty(Services.UserSettings.CurrentVersion));
                Services.UserSettings.CurrentVersion = currentVersion;
            }
        }

        private async Task<INavigationResult> NavigateScanner()
        {
            try
            {
                CanNavigate = false;

                // A refused permission offers the settings screen through the alert's accept
                // button and returns null without navigating. On success the scanner receives the
                // "wallet" key, where the verifier page sends "validate".
                if (!await this.CheckPermissionAsync<Permissions.Camera>("Камера нам је потребна како бисмо скенирали QR код.", true))
                {
                    if (await Services.PageDialogService.DisplayAlertAsync("Инфо", "Апликација нема дозволу да користи камеру вашег уређаја за скенирање QR кода.", "Подешавања", "Поништи"))
                    {
                        Services.AppInfo.ShowSettingsUI();
                    }
                    return null;
                }

                var navigationParameter = new NavigationParameters
                {
                    { "wallet", new object() }
                };
                return await Services.NavigationService.NavigateAsync("QRScannerPage", navigationParameter);
            }
            finally
            {
                CanNavigate = true;
            }

        }

        private async Task<INavigationResult> NavigateDGCPreview(UserDGCWrapper wrapper)
        {
            try
            {
                CanNavigate = false;
                // IndexOf uses the list's equality. A wrapper not found in the current list makes
                // the method return null without navigating.
                var index = UserCertificates.IndexOf(wrapper);
                if (index == -1)
                    return null;
                // The validation page receives the list's own element under "preview".
                var item = UserCertificates.ElementAt(index);
                var navPar = new NavigationParameters
                {
                { "preview", item }
                };
                return await Services.NavigationService.NavigateAsync("ValidationPage", navPar);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Runs as an async void command handler. CanNavigate comes back once the popup navigation
        /// call returns, while the actual removal waits for the popup's answer in OnNavigatedTo.
        /// </summary>
        private async void DeleteDGC(UserDGCWrapper w)
        {
            try
            {
                CanNavigate = false;
                toDelete = w.Source;
                var navPar = new NavigationParameters
                {
                    { "name", DGCTitle.GetName(w.DGC)}
                };
                await Services.NavigationService.NavigateAsync("ConfirmationPopup", navPar);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Resolves the storage service on each call. UserCertificates is set to null first, so
        /// bindings see two changes. The new list is sorted by DateAddedLocal, newest first, and an
        /// empty store leaves CertificatesExist false.
        /// </summary>
        private void reloadCertificates()
        {
            var storage = ShinyHost.Resolve<IUserDGCStorageService>();

            UserCertificates = null;
            UserCertificates = storage.AllSavedUserDGC.OrderByDescending(x => x.Source.DateAddedLocal).ToList();
            CertificatesExist = UserCertificates.Any();
        }
    }
}
