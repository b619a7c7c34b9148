/*
 * Page view model that sets its title, exposes ApiTestCommand wired to ApiTest and keeps the
 * injected DGC data provider in a read-only field.
 */
using DGC.Client.Mobile.ViewModel.Core;
using DGC.Contract;
using DGC.Contract.Model;
using Prism.Commands;
using Prism.AppModel;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Prism.Services;
using System.Net.Http;

namespace DGC.Client.Mobile.ViewModel
{
    public class MainPageViewModel : ViewModelBase
    {
        private readonly IDGCDataProvider _dgcDataProvider;

        public MainPageViewModel(BaseServices baseServices,
            IDGCDataProvider dgcDataProvider) : base(baseServices)
        {
            Title = "Main Page";
            // Wraps the parameterless ApiTest method as a Xamarin.Forms command, so any bound
            // control runs it when the command is executed.
            ApiTestCommand = new Xamarin.Forms.Command(ApiTest);
            _dgcDataProvider = dgcDataProvider;
        }

        public System.Windows.Input.ICommand ApiTestCommand { get; }

        public async void ApiTest()
        {
        }
    }
}
