// Stand-in for Prism's navigation API (Prism is not served): only the members this code base
// calls. Pages are found by their registered name; the first page becomes MainPage and every
// later one (popups too) is pushed modally on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Prism.Behaviors;
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        /// <summary>Null for a missing key.</summary>
        object this[string key] { get; }
        bool ContainsKey(string key);
        void Add(string key, object value);
        T GetValue<T>(string key);
    }

    public class NavigationParameters : INavigationParameters
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public object this[string key] => _values.TryGetValue(key, out var value) ? value : null;
        public bool ContainsKey(string key) => _values.ContainsKey(key);
        /// <summary>
        /// A repeated key throws here, as Dictionary.Add does, while Prism keeps every entry added
        /// under a key.
        /// </summary>
        public void Add(string key, object value) => _values.Add(key, value);
        /// <summary>
        /// No conversion is tried: a stored value of another type gives default, where Prism
        /// converts convertible values such as a string to a number.
        /// </summary>
        public T GetValue<T>(string key) => this[key] is T value ? value : default;
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    public class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
    }

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
        Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters = null);
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware { }

    public interface IInitialize { void Initialize(INavigationParameters parameters); }

    public interface IInitializeAsync { Task InitializeAsync(INavigationParameters parameters); }

    public interface IConfirmNavigation { bool CanNavigate(INavigationParameters parameters); }

    public interface IConfirmNavigationAsync { Task<bool> CanNavigateAsync(INavigationParameters parameters); }

    public interface IDestructible { void Destroy(); }

    /// <summary>
    /// Navigation over Application.Current: the page left gets OnNavigatedFrom, the page shown
    /// Initialize/InitializeAsync (when new) and OnNavigatedTo, a popped page Destroy. A page
    /// whose view model answers CanNavigate false is not left. Failures come back in the result
    /// and go to PrismApplicationBase.OnNavigationError.
    /// </summary>
    internal class PageNavigationService : INavigationService
    {
        private readonly IServiceProvider _container;

        public PageNavigationService(IServiceProvider container) => _container = container;

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true) =>
            Run(name, parameters, async p =>
            {
                // The name must be exactly one registered name, so a Prism path with several
                // segments, a leading slash or a query string finds no registration and throws
                // here.
                var registration = _container.GetRequiredKeyedService<ViewRegistration>(name);
                var page = (Page)_container.GetRequiredService(registration.Page);
                page.BindingContext = _container.GetRequiredService(registration.ViewModel);
                _container.GetRequiredService<IPageBehaviorFactory>().ApplyPageBehaviors(page);

                var from = PrismApplicationBase.TopPage;
                if (!await CanLeave(from, p)) return false;
                (page.BindingContext as IInitialize)?.Initialize(p);
                if (page.BindingContext is IInitializeAsync initializeAsync) await initializeAsync.InitializeAsync(p);

                // useModalNavigation is ignored: every page after the first is pushed modally,
                // where Prism pushes onto a NavigationPage when there is one.
                if (from == null) Application.Current.MainPage = page;
                else await Application.Current.MainPage.Navigation.PushModalAsync(page, animated);

                (from?.BindingContext as INavigatedAware)?.OnNavigatedFrom(p);
                (page.BindingContext as INavigatedAware)?.OnNavigatedTo(p);
                return true;
            });

        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true) =>
            Run("GoBack", parameters, p => Pop(p, animated, toRoot: false));

        public Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters = null) =>
            Run("GoBackToRoot", parameters, p => Pop(p, false, toRoot: true));

        private static async Task<bool> Pop(INavigationParameters parameters, bool animated, bool toRoot)
        {
            var navigation = Application.Current.MainPage.Navigation;
            if (navigation.ModalStack.Count == 0 || !await CanLeave(navigation.ModalStack.Last(), parameters)) return false;
            var popped = new List<Page>();
            Popping = true;
            try { do popped.Add(await navigation.PopModalAsync(animated)); while (toRoot && navigation.ModalStack.Count > 0); }
            finally { Popping = false; }
            Popped(popped, parameters);
            return true;
        }

        /// <summary>True while this service pops; PrismApplicationBase gives other pops (the back key) their page events.</summary>
        internal static bool Popping { get; private set; }

        internal static void Popped(List<Page> popped, INavigationParameters parameters)
        {
            foreach (var page in popped) (page.BindingContext as INavigatedAware)?.OnNavigatedFrom(parameters);
            (PrismApplicationBase.TopPage.BindingContext as INavigatedAware)?.OnNavigatedTo(parameters);
            foreach (var page in popped) (page.BindingContext as IDestructible)?.Destroy();
        }

        private static async Task<bool> CanLeave(Page page, INavigationParameters parameters) =>
            (page?.BindingContext as IConfirmNavigation)?.CanNavigate(parameters) != false &&
            (page?.BindingContext is not IConfirmNavigationAsync confirm || await confirm.CanNavigateAsync(parameters));

        private static async Task<INavigationResult> Run(string name, INavigationParameters parameters, Func<INavigationParameters, Task<bool>> navigate)
        {
            parameters ??= new NavigationParameters();
            try
            {
                return new NavigationResult { Success = await navigate(parameters) };
            }
            catch (Exception exception)
            {
                PrismApplicationBase.Current?.RaiseNavigationError(new NavigationError(name, parameters, exception));
                return new NavigationResult { Exception = exception };
            }
        }
    }
}
