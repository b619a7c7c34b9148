// Stand-in for Prism's container API (Prism is not served): only the members this code base
// calls, written over Microsoft.Extensions.DependencyInjection.
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Prism.Behaviors;
using Prism.Logging;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Forms;

namespace Prism.Ioc
{
    /// <summary>
    /// Where PrismApplicationBase gets its container. Services: the collection Prism registers
    /// into (null: a new one). Provider: called once after Prism's registrations, gives the
    /// provider built from Services (null: Services.BuildServiceProvider()).
    /// </summary>
    public static class ContainerLocator
    {
        public static IServiceCollection Services { get; set; }
        public static Func<IServiceProvider> Provider { get; set; }
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterRequiredTypes();
        IContainerRegistry Register<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        IContainerRegistry RegisterForNavigation<TPage, TViewModel>(string name = null) where TPage : Page where TViewModel : class;
    }

    /// <summary>A navigation name's page and view model types, kept in the container under the name.</summary>
    internal record ViewRegistration(Type Page, Type ViewModel);

    internal class ContainerRegistry : IContainerRegistry
    {
        private readonly IServiceCollection _services;

        public ContainerRegistry(IServiceCollection services) => _services = services;

        /// <summary>Prism's own services; anything registered for them before is kept.</summary>
        public IContainerRegistry RegisterRequiredTypes()
        {
            _services.TryAddSingleton<ILogger, TraceLogger>();
            _services.TryAddSingleton<INavigationService, PageNavigationService>();
            _services.TryAddSingleton<IPageDialogService, PageDialogService>();
            _services.TryAddSingleton<IDialogService, DialogService>();
            _services.TryAddSingleton<IPageBehaviorFactory, PageBehaviorFactory>();
            return this;
        }

        public IContainerRegistry Register<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
        {
            _services.AddTransient<TFrom, TTo>();
            return this;
        }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
        {
            _services.AddSingleton<TFrom, TTo>();
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TPage, TViewModel>(string name = null) where TPage : Page where TViewModel : class
        {
            _services.AddTransient<TPage>();
            _services.AddTransient<TViewModel>();
            _services.AddKeyedSingleton(name ?? typeof(TPage).Name, new ViewRegistration(typeof(TPage), typeof(TViewModel)));
            return this;
        }
    }
}
