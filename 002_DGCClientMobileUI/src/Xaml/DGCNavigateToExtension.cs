/*
 * XAML navigation extension that routes navigation through the source page's view model when it
 * derives from ViewModelBase, and falls back to Prism's default handling otherwise.
 */
using System;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DGC.Client.Mobile.ViewModel.Core;
using Prism.Navigation;
using Prism.Navigation.Xaml;
using Xamarin.Forms;

namespace DGC.Client.Mobile.UI.Xaml
{
    /// <summary>
    /// Lets the target page name be given as the extension's content.
    /// </summary>
    [ContentProperty(nameof(DGCNavigateToExtension.Name))]
    public class DGCNavigateToExtension: NavigateToExtension
    {
        protected override async Task HandleNavigation(INavigationParameters parameters, INavigationService navigationService)
        {
            try
            {
                if (SourcePage?.BindingContext is ViewModelBase vmBase)
                {
                    // Awaiting the command's observable waits until the view model's navigation
                    // finishes.
                    await vmBase
                        .NavigateCommand
                        .Execute(new NavigateToRequest(Name, parameters, UseModalNavigation, Animated))
                        .GetAwaiter();
                }
                else
                {
                    await base.HandleNavigation(parameters, navigationService);
                }
            }
            catch (Exception exception)
            {
                // Errors are reported to the handler and still rethrown to the caller.
                AsyncErrorHandler.HandleException(exception);
                throw;
            }
        }
    }
}
