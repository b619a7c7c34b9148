/*
 * Registers the user, session and app settings as singletons. AppSettings is created on first
 * resolve by binding Startup.Configuration onto a new instance; if that configuration is still
 * null, it is first built from embedded JSON files.
 */
namespace DGC.Client.Mobile.UI.Modules
{
    #region Using Directives

    using DGC.Client.Contract.Settings;
    using DGC.Client.Mobile.UI.Settings.AppSettings;
    using DGC.Client.Mobile.UI.Settings.SessionSettings;
    using DGC.Client.Mobile.UI.Settings.UserSettings;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.FileProviders;
    using Microsoft.Extensions.FileProviders.Embedded;
    using Shiny;

    #endregion

    /// <summary>
    /// A Shiny module.
    /// </summary>
    public class SettingsModule : ShinyModule
    {
        public override void Register(IServiceCollection services)
        {
            services.AddSingleton<ISecureUserSettings, SecureUserSettings>();

            services.AddSingleton<IUserSettings, UserSettings>();

            services.AddSingleton<ISessionSettings, SessionSettings>();

            // Note: Quick fix is using a singelton instead of transient to force creating a
            //       single instance, thus we have a single source of truth
            services.AddSingleton<IAppSettings, AppSettings>(resolver =>
            {
                if (Startup.Configuration == null)
                {
                    // Note: Load configuration manually
                    var configBuilder = new ConfigurationBuilder()
                        .AddJsonFile(new EmbeddedFileProvider(typeof(App).Assembly, typeof(App).Namespace), "appsettings.json", optional: false, reloadOnChange: true)
                        .AddJsonFile(new EmbeddedFileProvider(typeof(App).Assembly, typeof(App).Namespace), $"appsettings.{resolver.GetRequiredService<ISecureUserSettings>().SelectedEnvironment}.json", optional: true, reloadOnChange: true);

                    // Storing the result lets later readers of Startup.Configuration share it. For
                    // example, SelectedEnvironment Test also loads appsettings.Test.json, whose
                    // keys override the base file. A missing base file throws because it is not
                    // optional.
                    Startup.Configuration = configBuilder.Build();
                }

                var appSettings = new AppSettings();
                // Values are copied once, so later configuration changes do not reach this
                // instance.
                Startup.Configuration.Bind(appSettings);

                return appSettings;
            });
        }
    }
}
