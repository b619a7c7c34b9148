// Stand-in for Shiny.Prism (the Shiny packages are not served): Prism's container joined to
// Shiny's, so that ShinyHost.Resolve and Prism resolve the same services.
using System;
using Microsoft.Extensions.DependencyInjection;
using Prism.Ioc;

namespace Shiny.Prism
{
    /// <summary>
    /// Leaves the container unbuilt after ConfigureServices: Prism's application registers into
    /// the same services, then asks ContainerLocator.Provider, which builds the provider once,
    /// makes it ShinyHost's and runs the startup tasks.
    /// </summary>
    public abstract class PrismStartup : ShinyStartup
    {
        public override IServiceProvider CreateServiceProvider(IServiceCollection services)
        {
            IServiceProvider provider = null;
            ContainerLocator.Services = services;
            ContainerLocator.Provider = () => provider ??= Build(services);
            return null;
        }

        static IServiceProvider Build(IServiceCollection services)
        {
            ShinyHost.ServiceProvider = services.BuildServiceProvider();
            ShinyHost.StartTasks(services);
            return ShinyHost.ServiceProvider;
        }
    }
}
