// Stand-in for Prism.Forms' application base (Prism is not served): only the members this code
// base calls. The container is Microsoft.Extensions.DependencyInjection: registrations go into
// ContainerLocator.Services (shared with Shiny when set) and resolution through the provider
// that ContainerLocator.Provider gives once all registrations are in.
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Prism.AppModel;
using Prism.Ioc;
using Prism.Logging;
using Prism.Navigation;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Navigation.Xaml")]

namespace Prism
{
    public abstract class PrismApplicationBase : Application
    {
        /// <summary>
        /// Registers Prism's and the app's types, builds (or takes) the provider, then runs
        /// OnInitialized, all before the derived constructor's body runs.
        /// </summary>
        protected PrismApplicationBase()
        {
            var services = ContainerLocator.Services ?? new ServiceCollection();
            var registry = new ContainerRegistry(services);
            RegisterRequiredTypes(registry);
            RegisterTypes(registry);
            Container = ContainerLocator.Provider?.Invoke() ?? services.BuildServiceProvider();
            Logger = Container.GetRequiredService<ILogger>();
            NavigationService = Container.GetRequiredService<INavigationService>();
            // A modal page popped past the navigation service (the back key) gets the page events of a GoBack.
            ModalPopped += (s, e) => { if (!PageNavigationService.Popping) PageNavigationService.Popped(new() { e.Modal }, new NavigationParameters()); };
            OnInitialized();
        }

        public static new PrismApplicationBase Current => (PrismApplicationBase)Application.Current;

        protected IServiceProvider Container { get; }

        public ILogger Logger { get; }

        public INavigationService NavigationService { get; }

        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry) => containerRegistry.RegisterRequiredTypes();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        protected virtual void OnNavigationError(INavigationError navigationError) =>
            Logger.Log($"Navigation to '{navigationError.Name}' failed: {navigationError.Exception}");

        internal void RaiseNavigationError(INavigationError navigationError) => OnNavigationError(navigationError);

        /// <summary>The page on top: the last modal page, else MainPage.</summary>
        internal static Page TopPage => Application.Current?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? Application.Current?.MainPage;

        protected override void OnSleep() => (TopPage?.BindingContext as IApplicationLifecycleAware)?.OnSleep();

        protected override void OnResume() => (TopPage?.BindingContext as IApplicationLifecycleAware)?.OnResume();
    }

    public abstract class PrismApplication : PrismApplicationBase
    {
    }

    public interface INavigationError
    {
        string Name { get; }
        INavigationParameters Parameters { get; }
        Exception Exception { get; }
    }

    internal record NavigationError(string Name, INavigationParameters Parameters, Exception Exception) : INavigationError;
}

namespace Prism.Logging
{
    public interface ILogger
    {
        void Log(string message);
    }

    internal class TraceLogger : ILogger
    {
        public void Log(string message) => Trace.WriteLine(message, "Prism");
    }
}
