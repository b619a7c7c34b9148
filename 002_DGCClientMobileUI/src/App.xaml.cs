using Prism;
using Prism.Ioc;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DGC.Client.Mobile.Contract;
using DGC.Client.Mobile.ViewModel.Core;
using Prism.Behaviors;
using Microsoft.Extensions.Configuration;
using Prism.AppModel;
using Prism.Events;
using Microsoft.Extensions.Logging;
using Prism.Plugin.Logging;

namespace DGC.Client.Mobile.UI
{
    public partial class App : PrismApplication
    {
        public App()
        {
        }

        /// <summary>
        /// Runs after the container is built. InitializeComponent must come first so the XAML
        /// resources exist before any page is shown.
        /// </summary>
        protected override async void OnInitialized()
        {
            InitializeComponent();

            ConfigureLogger();

            try
            {

                // Faulted tasks nobody awaited surface here; their message is logged.
                TaskScheduler.UnobservedTaskException += (s, e) =>
                {
                    Logger.Log(e.Exception.Message);
                };

                // Startup navigation failures are swallowed below, so the app stays up without a
                // main page.
                await NavigationService.NavigateAsync("VMainPage");
            }
            catch(Exception)
            {
                
            }
        }

        protected override void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            // The base registrations are needed before the app's own singleton is added.
            containerRegistry.RegisterRequiredTypes();
            containerRegistry.RegisterSingleton<IKeyboardMapper, KeyboardMapper>();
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
