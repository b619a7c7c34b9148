/*
 * Registers the certificate services. The data refresher and provider are transient, while
 * validation, rule checking, CertLogic evaluation, schema validation and user certificate storage
 * are singletons.
 */
using DGC.Client.Contract;
using DGC.Client.Mobile.UI.Services;
using DGC.Client.Services;
using DGC.Contract;
using DGC.Services;
using Microsoft.Extensions.DependencyInjection;
using Shiny;

namespace DGC.Client.Mobile.UI.Modules
{
    /// <summary>
    /// A Shiny module.
    /// </summary>
    public class ServicesModule : ShinyModule
    {
        public override void Register(IServiceCollection services)
        {
            services.AddTransient<IDGCDataRefresher, DGCDataRefresher>(); // Note: To consume API data as well

            services.AddTransient<IDGCDataProvider, DGCDataProvider>();

            // A singleton is created once per container, so any state it keeps is shared by every
            // consumer.
            services.AddSingleton<IDGCValidation, DGCValidationService>();
            services.AddSingleton<IDGCRuleValidator, DGCRuleValidator>();
            services.AddSingleton<ICertLogicEvaluator, CertLogicEvaluator>();
            services.AddSingleton<IDCCSchemaValidator, DCCSchemaValidator>();

            services.AddSingleton<IUserDGCStorageService, UserDGCStorageService>();
        }
    }
}
