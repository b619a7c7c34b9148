/*
 * Builds the Shiny service collection for the Prism app. It registers the feature modules,
 * BaseServices as transient, and the global Rx exception handler as a singleton. On iOS it also
 * registers a background data refresh job, and at the end it hands the collection to an optional
 * platform callback.
 */
using Shiny;
using Prism.Ioc;
using Shiny.Prism;
using DGC.Client.Mobile.UI.Modules;
using Microsoft.Extensions.DependencyInjection;
using System;
using Shiny.Jobs;
using DGC.Client.Mobile.Services.Jobs;
using DGC.Client.Mobile.Contract.UI;
using Microsoft.Extensions.Configuration;
using DGC.Client.Mobile.ViewModel.Core;

namespace DGC.Client.Mobile.UI
{
    public class Startup : PrismStartup
    {
        private readonly Func<IServiceCollection, IServiceCollection> _configurePlatformSpecificServices;

        /// <summary>
        /// Static and settable from outside; nothing in this class assigns it.
        /// </summary>
        public static IConfiguration Configuration { get; set; }

        public Startup(
            Func<IServiceCollection, IServiceCollection> configurePlatformSpecificServices = null)
        {
            _configurePlatformSpecificServices = configurePlatformSpecificServices;
        }

        protected override void ConfigureServices(IServiceCollection services, IPlatform platform)
        {
            services.RegisterModule<EssentialsModule>();
            services.RegisterModule<SettingsModule>();
            services.RegisterModule<LoggingModule>();
            services.RegisterModule<HttpModule>();
            services.RegisterModule<ServicesModule>();

            services.AddTransient<BaseServices>();

            services.AddSingleton<RxGlobalExceptionHandler>();

            // Repeats every 12 hours, only on unmetered internet and when the battery is not low;
            // DeviceCharging = false means charging is not required.
            var refreshDataJob = new JobInfo(typeof(DGCRefreshDataJob), nameof(DGCRefreshDataJob))
            {
                BatteryNotLow = true,
                DeviceCharging = false,
                RequiredInternetAccess = InternetAccess.Unmetered,
                Repeat = true,
                PeriodicTime = TimeSpan.FromHours(12)
            };

            // The job is registered in this method only when the platform is iOS.
            if (ShinyPlatforms.IsIos(platform))
                services.RegisterJob(refreshDataJob);

            // Runs last, so platform code can add to the registrations above or override them; a
            // null callback is skipped.
            _configurePlatformSpecificServices?.Invoke(services);
        }
    }
}
