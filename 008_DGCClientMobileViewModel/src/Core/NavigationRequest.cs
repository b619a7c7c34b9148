/*
 * Abstract payload shared by NavigateToRequest and GoBackRequest; ViewModelBase passes parameters,
 * the nullable modal flag and the animation flag to Prism's navigation service.
 */
using Prism.Navigation;

namespace DGC.Client.Mobile.ViewModel.Core
{
    public abstract class NavigationRequest
    {
        protected NavigationRequest(INavigationParameters parameters,
            bool? isModalNavigation,
            bool animated)
        {
            Parameters = parameters;
            IsModalNavigation = isModalNavigation;
            Animated = animated;
        }
        public INavigationParameters Parameters { get; }
        public bool? IsModalNavigation { get; }
        public bool Animated { get; }
    }
}
