// Stand-in for Shiny's startup and module types (the Shiny packages are not served): only what
// this code base calls.
using System;
using System.IO;
using Microsoft.Extensions.DependencyInjection;

namespace Shiny
{
    /// <summary>What ShinyHost.Init asks of the host.</summary>
    public interface IPlatform
    {
        /// <summary>Platform name as Xamarin.Forms gives it ("iOS", "Android", ...).</summary>
        string Name { get; }

        /// <summary>The app's own data folder; the settings stores write here.</summary>
        DirectoryInfo AppData { get; }
    }

    public static class ShinyPlatforms
    {
        public static bool IsIos(IPlatform platform) => string.Equals(platform.Name, "iOS", StringComparison.OrdinalIgnoreCase);
    }

    public interface IShinyStartup
    {
        void ConfigureServices(IServiceCollection services, IPlatform platform);

        /// <summary>Builds the container from the configured services.</summary>
        IServiceProvider CreateServiceProvider(IServiceCollection services);
    }

    /// <summary>
    /// Base of startups: derived classes override ConfigureServices; one that must add its own
    /// registrations before the container is built (PrismStartup) overrides CreateServiceProvider.
    /// </summary>
    public abstract class ShinyStartup : IShinyStartup
    {
        protected abstract void ConfigureServices(IServiceCollection services, IPlatform platform);

        public virtual IServiceProvider CreateServiceProvider(IServiceCollection services) => services.BuildServiceProvider();

        void IShinyStartup.ConfigureServices(IServiceCollection services, IPlatform platform) => ConfigureServices(services, platform);
    }

    /// <summary>Start() runs once, after the container is built, on each singleton implementing it.</summary>
    public interface IShinyStartupTask
    {
        void Start();
    }

    public abstract class ShinyModule
    {
        public abstract void Register(IServiceCollection services);
    }

    public static class ShinyServiceCollectionExtensions
    {
        public static void RegisterModule<T>(this IServiceCollection services) where T : ShinyModule, new() =>
            new T().Register(services);
    }
}
