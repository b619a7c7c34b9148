// The app started as the phone starts it: Forms on the device stand-in's platform and loop,
// ShinyHost.Init with the device's services (network off: nothing leaves the machine) and the
// stores in a temp folder, then new App(appType) on the loop.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Apizr;
using DGC.Client.Contract;
using DGC.Client.Contract.Settings;
using DGC.Client.Mobile.UI;
using DGC.Client.Mobile.UI.Pages.Verifier;
using DGC.Client.Mobile.UI.Pages.Wallet;
using DGC.Client.Mobile.ViewModel;
using DGC.Client.Mobile.ViewModel.Popups;
using DGC.Client.Mobile.ViewModel.Verifier;
using DGC.Client.Mobile.ViewModel.Wallet;
using DGC.Contract;
using DeviceHost;
using Microsoft.Extensions.DependencyInjection;
using Shiny;
using Xunit;

namespace DGC.App.Tests
{
    public class AppTests
    {
        /// <summary>
        /// Shared by every start: its loop runs the app, and its AddServices supplies the device
        /// services to each new container.
        /// </summary>
        static readonly Phone Phone = new Phone(Directory.CreateTempSubdirectory("dgc-phone").FullName);

        /// <summary>
        /// The Name chooses platform-specific registrations: CallerJobsTests starts with "iOS" to
        /// get the refresh JobInfo that this class's "Android" start lacks.
        /// </summary>
        internal record Platform(string Name, DirectoryInfo AppData) : IPlatform;

        static AppTests()
        {
            FormsPlatform.Init(Phone.Loop, () => { });
            Phone.Connectivity.Switch(false);
            // A background thread of its own lets Start post to the loop and block meanwhile,
            // without keeping the process alive after the tests end.
            new Thread(Phone.Loop.Run) { IsBackground = true }.Start();
        }

        /// <summary>Starts the app on the loop; returns once the loop has settled.</summary>
        static Client.Mobile.UI.App Start(AppType appType)
        {
            // Completed on the loop thread with either the App or the exception, so the test
            // thread can wait on it.
            var started = new TaskCompletionSource<Client.Mobile.UI.App>();
            Phone.Loop.Post(() =>
            {
                try
                {
                    // A new temp folder for each start keeps settings saved by an earlier start
                    // from being loaded again.
                    ShinyHost.Init(new Platform("Android", Directory.CreateTempSubdirectory("dgc-app")), new Startup(Phone.AddServices));
                    var app = new Client.Mobile.UI.App(appType);
                    Action settled = null;
                    // The handler unsubscribes on its first call, since the shared loop goes quiet
                    // again later and a second SetResult would throw.
                    settled = () => { Phone.Loop.Quiet -= settled; started.SetResult(app); };
                    Phone.Loop.Quiet += settled;
                }
                catch (Exception e)
                {
                    // Without this, an exception in Init or the App constructor would stay on the
                    // loop thread, and the test would only see a timeout.
                    started.SetException(e);
                }
            });
            // A faulted task makes Wait throw its exception; a loop that never goes quiet fails
            // here after 30 seconds.
            Assert.True(started.Task.Wait(TimeSpan.FromSeconds(30)));
            return started.Task.Result;
        }

        [Theory]
        [InlineData(AppType.Validator, typeof(VMainPage), typeof(VMainPageViewModel))]
        [InlineData(AppType.Wallet, typeof(WMainPage), typeof(WMainPageViewModel))]
        public void StartsOnTheChosenAppsMainPage(AppType appType, Type page, Type viewModel)
        {
            var app = Start(appType);
            Assert.IsType(page, app.MainPage);
            Assert.IsType(viewModel, app.MainPage.BindingContext);
        }

        [Fact]
        public void ContainerResolvesViewModelsSettingsApiAndValidators()
        {
            Start(AppType.Validator);
            var services = ShinyHost.ServiceProvider;
            // The view models of both apps must resolve, although only the validator app was
            // started.
            foreach (var viewModel in new[] { typeof(VMainPageViewModel), typeof(WMainPageViewModel), typeof(QRScannerPageViewModel), typeof(ValidationPageViewModel),
                typeof(ManualsViewModel), typeof(ExpiredWarningPopupViewModel), typeof(ConfirmationPopupViewModel), typeof(MainPageViewModel), typeof(SecondPageViewModel) })
                Assert.IsType(viewModel, services.GetRequiredService(viewModel));

            var settings = services.GetRequiredService<IAppSettings>();
            // These are the defaults when no configuration is set; PhoneApp.Dispose resets
            // Startup.Configuration so they still hold after CallerJobsTests has run.
            Assert.Equal((DGC.Contract.Environment.Production, "http://localhost:5000/", "RS", 24),
                (settings.Info.Environment, settings.DGCGateway.BaseAddress, settings.DGCGateway.DefaultCountry, settings.DGCGateway.RefreshIntervalHours));
            Assert.NotNull(services.GetRequiredService<IApizrManager<IDGCGatewayApi>>());
            Assert.NotNull(services.GetRequiredService<IDGCValidation>());
            Assert.NotNull(services.GetRequiredService<IDGCRuleValidator>());
            Assert.NotNull(services.GetRequiredService<IDCCSchemaValidator>());
            Assert.NotNull(services.GetRequiredService<ICertLogicEvaluator>());
        }
    }
}
