/*
 * Back-navigation payload for ViewModelBase.GoBackCommand; its Type chooses between popping one
 * page and returning to the navigation root.
 */
using Prism.Navigation;
using Prism.Navigation.Xaml;

namespace DGC.Client.Mobile.ViewModel.Core
{
    public class GoBackRequest : NavigationRequest
    {
        public GoBackRequest(GoBackType type,
            INavigationParameters parameters,
            bool? isModalNavigation,
            bool animated)
            : base(parameters, isModalNavigation, animated)
        {
            Type = type;
        }

        public GoBackType Type { get; }
    }
}
