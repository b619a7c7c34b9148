/*
 * Boots a Prism app that opens either the wallet or the verifier main page, depending on the
 * AppType given to the public constructor. The public constructor stores that choice in a static
 * field inside its constructor-initializer, so the value is set before the base constructor runs
 * OnInitialized. OnInitialized loads the XAML, calls ConfigureLogger, sends unobserved task
 * exceptions to the logger and then navigates by page name. RegisterTypes maps those page names,
 * and the other pages, to their view models.
 */
using Prism;
using Prism.Ioc;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DGC.Client.Mobile.Contract;
using DGC.Client.Mobile.UI.Pages;
using DGC.Client.Mobile.UI.Pages.Verifier;
using DGC.Client.Mobile.UI.Pages.Wallet;
using DGC.Client.Mobile.UI.Popups;
using DGC.Client.Mobile.ViewModel;
using DGC.Client.Mobile.ViewModel.Core;
using DGC.Client.Mobile.ViewModel.Popups;
using DGC.Client.Mobile.ViewModel.Verifier;
using DGC.Client.Mobile.ViewModel.Wallet;
using Prism.Behaviors;
using Microsoft.Extensions.Configuration;
using Prism.AppModel;
using Microsoft.Extensions.Logging;

namespace DGC.Client.Mobile.UI
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Static so the constructor-initializer can write it before the instance exists; it is
        /// shared by every App instance, and the last one constructed sets it.
        /// </summary>
        private static AppType _appType;

        /// <summary>
        /// The base constructor runs OnInitialized, so the choice is kept before it runs.
        /// </summary>
        public App(AppType appType = AppType.Validator) : this(_appType = appType, 0)
        {
        }

        /// <summary>
        /// The discarded int only tells this overload apart from the public one.
        /// </summary>
        private App(AppType appType, int _)
        {
        }

        protected override async void OnInitialized()
        {
            InitializeComponent();

            ConfigureLogger();

            try
            {

                // This handler is added again on every OnInitialized call and is never removed.
                TaskScheduler.UnobservedTaskException += (s, e) =>
                {
                    Logger.Log(e.Exception.Message);
                };

                // Startup navigation failures are logged below; the app stays up without a main page.
                await NavigationService.NavigateAsync(_appType == AppType.Wallet ? "WMainPage" : "VMainPage");
            }
            catch(Exception ex)
            {
                Logger.Log(ex.ToString());
            }
        }

        protected override void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterRequiredTypes();
            containerRegistry.RegisterSingleton<IKeyboardMapper, KeyboardMapper>();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The page class names become the navigation keys, so renaming VMainPage or WMainPage
            // breaks the string navigation in OnInitialized; both manuals pages share
            // ManualsViewModel.
            containerRegistry.RegisterForNavigation<VMainPage, VMainPageViewModel>();
            containerRegistry.RegisterForNavigation<WMainPage, WMainPageViewModel>();
            containerRegistry.RegisterForNavigation<QRScannerPage, QRScannerPageViewModel>();
            containerRegistry.RegisterForNavigation<ValidationPage, ValidationPageViewModel>();
            containerRegistry.RegisterForNavigation<VManualsPage, ManualsViewModel>();
            containerRegistry.RegisterForNavigation<WManualsPage, ManualsViewModel>();
            containerRegistry.RegisterForNavigation<ExpiredWarningPopup, ExpiredWarningPopupViewModel>();
            containerRegistry.RegisterForNavigation<ConfirmationPopup, ConfirmationPopupViewModel>();
            containerRegistry.RegisterForNavigation<MainPage, MainPageViewModel>();
            containerRegistry.RegisterForNavigation<SecondPage, SecondPageViewModel>();
            // Registers CustomPageBehaviorFactory as the page behavior factory, so content pages
            // get its safe-area and navigation-bar settings.
            containerRegistry.RegisterSingleton<IPageBehaviorFactory, CustomPageBehaviorFactory>();
        }

        protected override void OnNavigationError(INavigationError navigationError)
        {
            base.OnNavigationError(navigationError);
        }


        private void ConfigureLogger()
        {
        }
    }
}
