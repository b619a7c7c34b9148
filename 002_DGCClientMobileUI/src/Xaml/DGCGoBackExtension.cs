/*
 * Routes XAML go-back navigation through the page's view model when that view model derives from
 * ViewModelBase. In that case it runs GoBackCommand with a request carrying the back type,
 * parameters, modal flag and animation flag; other pages fall back to Prism's default go-back.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DGC.Client.Mobile.Contract.Navigation;
using DGC.Client.Mobile.ViewModel.Core;
using Prism.Navigation;
using Prism.Navigation.Xaml;

namespace DGC.Client.Mobile.UI.Xaml
{
    public class DGCGoBackExtension : GoBackExtension
    {
        protected override async Task HandleNavigation(INavigationParameters parameters, INavigationService navigationService)
        {
            try
            {
                if (
                    SourcePage?.BindingContext is ViewModelBase vmBase)
                {
                    await vmBase.GoBackCommand.Execute(new GoBackRequest(GoBackType, parameters, UseModalNavigation, Animated));
                }
                else
                {
                    await base.HandleNavigation(parameters, navigationService);
                }
            }
            catch (Exception ex)
            {
                // Reported to AsyncErrorHandler, then rethrown so callers still see the failure.
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }
    }
}
