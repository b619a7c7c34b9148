/*
 * Verifier home page logic. On each arrival it initializes the rule evaluator and clears cached
 * data if the app version changed. On the first arrival in the process, or whenever the cache is
 * empty, it refreshes data that the provider reports as due. The navigation commands share the
 * CanNavigate flag: it is set false while a navigation or launcher call is awaited and restored in
 * finally, which disables the commands against repeat taps. The _refreshing field keeps refreshes
 * from overlapping. A refresh that leaves data still due opens ExpiredWarningPopup.
 */
using DGC.Client.Mobile.ViewModel.Core;
using DGC.Contract;
using DGC.Contract.Model;
using Prism.Commands;
using Prism.Navigation;
using ReactiveUI.Fody.Helpers;
using Shiny;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;


namespace DGC.Client.Mobile.ViewModel.Verifier
{
    public class VMainPageViewModel : ViewModelBase
    {
        public const string PrivacyPolicyURL = "https://www.euprava.gov.rs/PolitikaPrivatnostiProveriEUDZS";

        private readonly IDGCDataProvider _dgcDataProvider;
        private bool _refreshing;

        public ICommand NavigateScannerCommand { get; }
        public ICommand TermsConditionsCommand { get; }
        public ICommand ManualsCommand { get; }
        public ICommand RefreshCommand { get; }

        [Reactive] public bool IsRefreshing { get; set; }
        [Reactive] public bool CanNavigate { get; set; }
        /// <summary>
        /// Static, so every instance shares it. Only the first arrival in the process checks for a
        /// refresh regardless of the cache state.
        /// </summary>
        private static bool firstNavigatedTo = true;
        public VMainPageViewModel(BaseServices baseServices, IDGCDataProvider dgcDataProvider) : base(baseServices)
        {
            CanNavigate = true;
            _refreshing = false;
            Title = "Verifier Main Page";
            NavigateScannerCommand = new DelegateCommand(async () => await NavigateScanner()).ObservesCanExecute(() => CanNavigate);
            TermsConditionsCommand = new DelegateCommand(async () => await NavigateToTermsAndConditions()).ObservesCanExecute(() => CanNavigate);
            ManualsCommand = new DelegateCommand( async () => await NavigateToManuals()).ObservesCanExecute(() => CanNavigate);
            // Not gated by CanNavigate; the _refreshing check in RefreshData drops calls that
            // overlap a running refresh.
            RefreshCommand = new DelegateCommand(async () => await RefreshData(false));

            _dgcDataProvider = dgcDataProvider;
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

        private async Task NavigateToManuals()
        {
            try
            {
            CanNavigate = false;
            var navParam = new NavigationParameters()
            {
                { "privacyurl", PrivacyPolicyURL }
            };
            await Services.NavigationService.NavigateAsync("VManualsPage", navParam);

            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// isManual is true only when called from RefreshIfNecessary, and only then does the method
        /// raise IsRefreshing itself. Navigation is blocked during the refresh only if the cache is
        /// empty.
        /// </summary>
        private async Task RefreshData(bool isManual)
        {
            if(_refreshing)
            {
                return;
            }

            _refreshing = true;

            try
            {
                if(isManual)
                {
                    IsRefreshing = true;
                }

                if(Services.SecureUserSettings.IsCacheEmpty())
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
                // Runs even when the provider throws, since the empty catch swallows the
                // exception, so the flags come back and later refreshes are not locked out.
                CanNavigate = true;
                IsRefreshing = false;
                _refreshing = false;
            }
            
            // Checked after the flags reset. If data is still due, whether the refresh failed or
            // threw, the popup opens with the failure text as its single info item.
            var expired = _dgcDataProvider.IsRefreshRequired();

            if(expired)
            {
                var p = new NavigationParameters()
                {
                    { "showexpired", "" },
                    { "info", "Неуспешно освежавање података." }
                };
                await Services.NavigationService.NavigateAsync("ExpiredWarningPopup", p);
            }
        }

        /// <summary>
        /// CheckVersion runs before the cache check below, so a cache it clears can be seen there.
        /// </summary>
        protected async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            var evaluator = ShinyHost.Resolve<ICertLogicEvaluator>();
            await evaluator.InitializeAsync();
            CheckVersion();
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
            // A stored version that differs from Version clears the secure cache, passing true
            // when no version was stored before. It then records the current version, so the
            // clearing happens once per version.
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
                // If permission is refused, the alert's accept button opens the system settings
                // and the method returns null without navigating. On success the scanner receives
                // the "validate" key, where the wallet page sends "wallet".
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
                    { "validate", new object() }
                };
                return await Services.NavigationService.NavigateAsync("QRScannerPage", navigationParameter);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }
}
