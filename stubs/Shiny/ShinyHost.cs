// Stand-in for Shiny's ShinyHost (the Shiny packages are not served): the app's one service
// container, over Microsoft.Extensions.DependencyInjection.
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Shiny
{
    public static class ShinyHost
    {
        public static IServiceProvider ServiceProvider { get; set; }

        public static T Resolve<T>() => ServiceProvider.GetService<T>();

        public static Lazy<T> LazyResolve<T>() => new Lazy<T>(() => Resolve<T>());
    }
}
