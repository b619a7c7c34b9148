/*
 * Forward-navigation payload; ViewModelBase.HandleNavigationRequest hands Uri, parameters, modal
 * flag and animation flag to Prism's NavigateAsync.
 */
using Prism.Navigation;

namespace DGC.Client.Mobile.ViewModel.Core
{
    public class NavigateToRequest : NavigationRequest
    {
        public NavigateToRequest(string uri,
            INavigationParameters parameters,
            bool? isModalNavigation,
            bool animated)
            : base(parameters, isModalNavigation, animated)
        {
            Uri = uri;
        }

        public string Uri { get; }
    }
}
