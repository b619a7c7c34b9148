// Stand-in for Prism's XAML navigation extensions (Prism is not served): only the members this
// code base calls. Each extension is the command it gives; the command parameter may be the
// navigation parameters (see ParameterExtension).
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prism.Navigation.Xaml
{
    public enum GoBackType
    {
        Default,
        ToRoot
    }

    public abstract class NavigationExtensionBase : IMarkupExtension<ICommand>, ICommand
    {
        private Element _target;

        /// <summary>The page holding the element the command is set on (found on first use if not set).</summary>
        public Page SourcePage { get; set; }

        public bool? UseModalNavigation { get; set; }

        public bool Animated { get; set; } = true;

        public event EventHandler CanExecuteChanged { add { } remove { } }

        /// <summary>
        /// Always true in this stub, and CanExecuteChanged is never raised; Prism's extension
        /// returns false while a navigation it started is still running.
        /// </summary>
        public bool CanExecute(object parameter) => true;

        public async void Execute(object parameter)
        {
            try
            {
                for (var element = _target; SourcePage == null && element != null; element = element.Parent)
                    SourcePage = element as Page;
                // This stub navigates with the application's navigation service. Prism takes the
                // navigation service of SourcePage instead.
                await HandleNavigation(parameter as INavigationParameters ?? new NavigationParameters(),
                    PrismApplicationBase.Current.NavigationService);
            }
            catch (Exception exception)
            {
                PrismApplicationBase.Current?.Logger.Log(exception.ToString());
            }
        }

        protected abstract Task HandleNavigation(INavigationParameters parameters, INavigationService navigationService);

        public ICommand ProvideValue(IServiceProvider serviceProvider)
        {
            _target = (serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget)?.TargetObject as Element;
            return this;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty(nameof(Name))]
    public class NavigateToExtension : NavigationExtensionBase
    {
        public string Name { get; set; }

        protected override Task HandleNavigation(INavigationParameters parameters, INavigationService navigationService) =>
            navigationService.NavigateAsync(Name, parameters, UseModalNavigation, Animated);
    }

    public class GoBackExtension : NavigationExtensionBase
    {
        public GoBackType GoBackType { get; set; }

        protected override Task HandleNavigation(INavigationParameters parameters, INavigationService navigationService) =>
            GoBackType == GoBackType.ToRoot
                ? navigationService.GoBackToRootAsync(parameters)
                : navigationService.GoBackAsync(parameters, UseModalNavigation, Animated);
    }

    /// <summary>One navigation parameter, given as a command parameter.</summary>
    [ContentProperty(nameof(Value))]
    public class ParameterExtension : IMarkupExtension<INavigationParameters>
    {
        public string Key { get; set; }

        public object Value { get; set; }

        public INavigationParameters ProvideValue(IServiceProvider serviceProvider) => new NavigationParameters { { Key, Value } };

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
