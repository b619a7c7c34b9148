/*
 * Registers the logging services with an empty builder callback, so loggers can be injected but no
 * providers are added here.
 */
namespace DGC.Client.Mobile.UI.Modules
{
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;
    using Shiny;

    /// <summary>
    /// A Shiny module.
    /// </summary>
    public class LoggingModule : ShinyModule
    {
        public override void Register(IServiceCollection services)
        {
            services.AddLogging(loggingBuilder =>
            {
            });
        }
    }
}
