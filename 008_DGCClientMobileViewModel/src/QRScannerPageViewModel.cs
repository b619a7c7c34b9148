/*
 * Drives a QR scanning page: a detected code is parsed and checked as a DGC, and on success
 * scanning is paused and the code is passed to ValidationPage under a key chosen by the app mode.
 * The mode is fixed on the first navigation here by the presence of a "wallet" parameter. On later
 * returns the page resumes scanning or, in wallet mode without "continueScanning", goes back.
 * Rejected codes restart scanning and show a message for two seconds, and notDGCFlag keeps
 * overlapping detections from restarting it. CanNavigate disables the back and manuals commands
 * while a navigation runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GoogleVisionBarCodeScanner;
using DGC.Client.Mobile.ViewModel.Core;
using DGC.Contract;
using DGC.Contract.Model;
using DGC.Validation.Services;
using Prism.Commands;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Xamarin.Forms;

namespace DGC.Client.Mobile.ViewModel
{
    public class QRScannerPageViewModel : ViewModelBase
    {
        private readonly IDGCDataProvider _dgcDataProvider;

        /// <summary>
        /// Holds Validator until the first OnNavigatedTo decides the mode.
        /// </summary>
        AppType appType = AppType.Validator;
        /// <summary>
        /// Makes the mode and header be set only once; later navigations to this page only decide
        /// whether to resume scanning.
        /// </summary>
        bool initialized = false;
        /// <summary>
        /// True while the two-second error message is on screen.
        /// </summary>
        bool notDGCFlag = false;

        [Reactive] public bool CanNavigate { get; set; } = true;
        [Reactive] public bool QRCodeNotDGC { get; set; }
        [Reactive] public string QRCodeErrorMessage { get; set; }
        [Reactive] public string Header { get; set; }
        public ICommand DetectedQRCommand { get; set; }
        public ICommand BackCommand { get; set; }
        public ICommand ManualsCommand { get; set; }

        public QRScannerPageViewModel(BaseServices baseServices, IDGCDataProvider dgcDataProvider) : base(baseServices)
        {
            Title = "Scanner Main Page";

            DetectedQRCommand = new Command<OnDetectedEventArg>(qrDetected);

            // ObservesCanExecute re-queries the command whenever CanNavigate raises a change, so
            // both buttons grey out during navigation.
            BackCommand = new DelegateCommand(async () => await Back())
                .ObservesCanExecute(() => CanNavigate);
            ManualsCommand = new DelegateCommand(async () => await Manuals())
                .ObservesCanExecute(() => CanNavigate);
            _dgcDataProvider = dgcDataProvider;
        }

        async Task Manuals()
        {
            try
            {
                // Blocks a second tap from starting another navigation; the finally block restores
                // it even if navigation throws.
                CanNavigate = false;
                // The mode picks both the manuals page and the privacy URL passed to it.
                if (appType == AppType.Validator)
                {
                    
                    var navParam = new NavigationParameters();
                    navParam.Add("privacyurl", "https://www.portal.example/PolitikaPrivatnostiProveriEUDZS");
                    await this.Services.NavigationService.NavigateAsync("VManualsPage", navParam);
                }
                else
                {
                    
                    var navParam = new NavigationParameters();
                    navParam.Add("privacyurl", "http://www.portal.example/PolitikaPrivatnostiMojEUDZS");
                    await this.Services.NavigationService.NavigateAsync("WManualsPage", navParam);
                }
            }
            finally
            {
                CanNavigate = true;
            }
        }

        async Task Back()
        {
            try
            {
                CanNavigate = false;
                await Services.NavigationService.GoBackAsync();
            }
            finally
            {
                CanNavigate = true;
            }
        }

        async void qrDetected(OnDetectedEventArg e)
        {
            // Only the first barcode in the detection result is handled.
            var qr = e.BarcodeResults.First();

            var qrCode = QRCode.Create(qr.DisplayValue);

            if (qrCode == null)
            {
                // Scanning restarts before the flag check, so the camera keeps scanning even when
                // a message is already showing.
                Methods.SetIsScanning(true);
                // A second bad code within the two seconds returns here and does not extend the
                // message.
                if (notDGCFlag) return;

                notDGCFlag = true;
                QRCodeErrorMessage = String.Format("Детектовани QR код не представља ЕУ Дигитални зелени сертификат");

                QRCodeNotDGC = true;
                await Task.Delay(2000);
                QRCodeNotDGC = false;

                notDGCFlag = false;
                return;
            }

            // A parsed QR code can still fail the DGC format check, which gets its own message.
            var isDGC = DGCService.IsDGC(qrCode);

            if (isDGC != VerificationStatus.Success)
            {
                Methods.SetIsScanning(true);
                if (notDGCFlag) return;

                notDGCFlag = true;
                QRCodeErrorMessage = String.Format("ЕУ Дигитални зелени сертификат - формат није исправан.");

                QRCodeNotDGC = true;
                await Task.Delay(2000);
                QRCodeNotDGC = false;

                notDGCFlag = false;
                return;
            }

            QRCodeNotDGC = false;

            // Pausing stops further detections while ValidationPage opens; OnNavigatedTo resumes
            // scanning when the user comes back.
            Methods.SetIsScanning(false);
            // Both modes open the same page and differ only in the parameter key: "add" for
            // Wallet, "validate" for Validator.
            switch (appType)
            {
                case AppType.Wallet:
                    var addNavPar = new NavigationParameters();
                    addNavPar.Add("add", qrCode);
                    await Services.NavigationService.NavigateAsync("ValidationPage", addNavPar);
                    break;
                case AppType.Validator:
                    var validateNavPar = new NavigationParameters();
                    validateNavPar.Add("validate", qrCode);
                    await Services.NavigationService.NavigateAsync("ValidationPage", validateNavPar);
                    break;
            }
        }
        
        protected override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (!initialized)
            {
                initialized = true;
                // Null parameters or a missing "wallet" entry both mean Validator mode.
                if (parameters == null || parameters["wallet"] == null)
                {
                    appType = AppType.Validator;
                    Header = "Верификација";
                }
                else
                {
                    appType = AppType.Wallet;
                    Header = "Нови сертификат";
                }

                Methods.SetIsScanning(true);
            }
            else
            {
                bool scanning;
                if (appType == AppType.Wallet)
                {
                    // In wallet mode, the page returning here must send "continueScanning" to keep
                    // scanning; without it the scanner closes itself too.
                    var continueScanning = parameters["continueScanning"];
                    scanning = continueScanning != null;
                }
                else scanning = true;

                if (scanning) Methods.SetIsScanning(true);
                else await Services.NavigationService.GoBackAsync();
            }
        }
    }
}
