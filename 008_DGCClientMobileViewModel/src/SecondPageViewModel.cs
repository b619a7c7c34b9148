/*
 * Page view model that sets its title and, on navigation, reads the "Foo" navigation parameter as
 * a string into a local variable.
 */
using System;
using DGC.Client.Mobile.ViewModel.Core;
using Prism.Commands;
using Prism.Navigation;


namespace DGC.Client.Mobile.ViewModel
{
    public class SecondPageViewModel : ViewModelBase
    {
        public SecondPageViewModel(BaseServices baseServices) : base(baseServices)
        {
            Title = "Second page";
        }

        protected override void OnNavigatedTo(INavigationParameters parameters)
        {
            String value = parameters.GetValue<string>("Foo");
          
        }
    }
}
