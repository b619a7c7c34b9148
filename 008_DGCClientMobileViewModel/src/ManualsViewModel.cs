/*
 * Backs a manuals page: navigation hands it a privacy URL, which the privacy command later opens
 * through the launcher service, while the back command pops the navigation stack.
 */
using System;
using System.Windows.Input;
using GoogleVisionBarCodeScanner;
using DGC.Client.Mobile.ViewModel.Core;
using DGC.Contract.Model;
using DGC.Validation.Services;
using Prism.Commands;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Xamarin.Forms;

namespace DGC.Client.Mobile.ViewModel
{
    public class ManualsViewModel : ViewModelBase
    {
        public System.Windows.Input.ICommand PrivacyPolicyCommand { get; }

        public System.Windows.Input.ICommand BackCommand { get; set; }

        /// <summary>
        /// Starts empty and is replaced in OnNavigatedTo; the command reads the field when it runs,
        /// so it opens whatever URL the latest navigation supplied.
        /// </summary>
        private string privacyUrl = "";

        public ManualsViewModel(BaseServices baseServices) : base(baseServices)
        {
            BackCommand = new Command(async () =>
            {
                await Services.NavigationService.GoBackAsync();
            });

            PrivacyPolicyCommand = new Command(async () => await Services.LauncherService.OpenAsync(privacyUrl));
        }

        protected override void OnNavigatedTo(INavigationParameters parameters)
        {
            // The key must match the "privacyurl" key the scanner page adds; a non-string value
            // becomes null through the as cast.
            privacyUrl = parameters["privacyurl"] as string;
        }

    }
}
