// Stand-in for Shiny's ShinyHost (the Shiny packages are not served): the app's one service
// container, over Microsoft.Extensions.DependencyInjection.
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Shiny.Stores;

namespace Shiny
{
    public static class ShinyHost
    {
        public static IServiceProvider ServiceProvider { get; set; }

        public static T Resolve<T>() => ServiceProvider.GetService<T>();

        public static Lazy<T> LazyResolve<T>() => new Lazy<T>(() => Resolve<T>());

        /// <summary>
        /// 1. a new ServiceCollection holding the platform as IPlatform; 2. startup.ConfigureServices;
        /// 3. every INotifyPropertyChanged singleton is bound to its store (ObjectStoreBinder);
        /// 4. startup.CreateServiceProvider builds the container (a startup may add registrations
        /// there first) and it becomes ServiceProvider; 5. Start() runs once on each registered
        /// singleton that implements IShinyStartupTask, in registration order. A startup that
        /// returns null (PrismStartup) builds the container later and runs step 5 itself.
        /// </summary>
        public static void Init(IPlatform platform, IShinyStartup startup)
        {
            var services = new ServiceCollection();
            services.AddSingleton(platform);
            startup.ConfigureServices(services, platform);
            ObjectStoreBinder.Bind(services, platform);
            ServiceProvider = startup.CreateServiceProvider(services);
            if (ServiceProvider != null)
                StartTasks(services);
        }

        /// <summary>Step 5 of Init, over ServiceProvider.</summary>
        internal static void StartTasks(IServiceCollection services)
        {
            var tasks = services
                .Where(d => d.Lifetime == ServiceLifetime.Singleton && !d.IsKeyedService &&
                    typeof(IShinyStartupTask).IsAssignableFrom(d.ImplementationType ?? d.ImplementationInstance?.GetType() ?? d.ServiceType))
                .Select(d => d.ServiceType).Distinct()
                .SelectMany(t => ServiceProvider.GetServices(t)).OfType<IShinyStartupTask>().Distinct().ToList();
            foreach (var task in tasks)
                task.Start();
        }
    }
}
