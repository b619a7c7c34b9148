/*
 * Drives a yes/no popup. It shows the text passed under "name" and closes itself with a
 * "confirmed" flag: true from ConfirmCommand, false from RejectCommand. The wallet page reads that
 * flag in its own OnNavigatedTo.
 */
using DGC.Client.Mobile.ViewModel.Core;
using DGC.Contract;
using DGC.Contract.Model;
using Prism.Navigation;
using ReactiveUI.Fody.Helpers;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace DGC.Client.Mobile.ViewModel.Popups
{
    public class ConfirmationPopupViewModel : ViewModelBase
    {
        private readonly IDGCDataProvider _dgcDataProvider;

        public ICommand ConfirmCommand { get; }
        public ICommand RejectCommand { get; }

        [Reactive] public string Name { get; set; }

        public ConfirmationPopupViewModel(BaseServices baseServices, IDGCDataProvider dgcDataProvider) : base(baseServices)
        {
            Title = "Popup Page";
            ConfirmCommand = new Command(confirm);
            RejectCommand = new Command(reject);
            _dgcDataProvider = dgcDataProvider;
        }

        /// <summary>
        /// Going back carries the answer to the page that opened the popup, rather than returning
        /// it from a method.
        /// </summary>
        private async void confirm()
        {
            var navPar = new NavigationParameters
            {
                { "confirmed", true }
            };
            await Services.NavigationService.GoBackAsync(navPar);
        }

        private async void reject()
        {
            var navPar = new NavigationParameters
            {
                { "confirmed", false}
            };
            await Services.NavigationService.GoBackAsync(navPar);
        }

        protected override void OnNavigatedFrom(INavigationParameters navParam)
        {
        }

        protected override void OnNavigatedTo(INavigationParameters parameters)
        {
            // A non-string value leaves Name null, because the as cast yields null.
            if (parameters.ContainsKey("name"))
                Name = parameters["name"] as string;
        }
    }
}
