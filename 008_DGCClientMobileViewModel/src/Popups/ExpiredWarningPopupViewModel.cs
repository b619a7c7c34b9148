/*
 * Backs the warning popup that the main pages open when stored data is due for a refresh.
 * OnNavigatedTo reads its flags from the navigation parameters, and BackCommand simply goes back.
 */
using DGC.Client.Mobile.ViewModel.Core;
using DGC.Contract;
using Prism.Navigation;
using ReactiveUI.Fody.Helpers;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace DGC.Client.Mobile.ViewModel.Popups
{
    public class ExpiredWarningPopupViewModel : ViewModelBase
    {

        public ICommand BackCommand { get; }

        [Reactive] public IEnumerable<string> Items { get; private set; }
        [Reactive] public bool ShowInfo { get; private set; }
        [Reactive] public bool ShowExpired { get; private set; }
        [Reactive] public string Name { get; set; }
        [Reactive] public bool IsVisible { get; private set; }

        public ExpiredWarningPopupViewModel(BaseServices baseServices, IDGCDataProvider dgcDataProvider) : base(baseServices)
        {
            Title = "Popup Page";
            BackCommand = new Command(async () => await Services.NavigationService.GoBackAsync());

        }

        protected override void OnNavigatedTo(INavigationParameters parameters)
        {    
            // Only the key's presence counts; the main pages pass an empty string under it.
            ShowExpired = parameters.ContainsKey("showexpired");
            // A missing or non-string "info" becomes empty, which leaves ShowInfo false and Items
            // unset.
            var info = parameters.ContainsKey("info") ? parameters["info"] as string : "";
            if (!string.IsNullOrEmpty(info))
            {

                // Each semicolon starts a new item, so "a;b" gives two items and a text with no
                // semicolon gives one.
                var items = info.Split(";");
                Items = items;
                ShowInfo = true;
            }
            IsVisible = true;
        }

    }
}
