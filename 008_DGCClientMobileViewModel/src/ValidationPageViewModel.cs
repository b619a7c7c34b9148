/*
 * Verifies a certificate QR code and presents the result on one page, in either a validator mode
 * or a wallet mode. OnNavigatedTo reads one of three navigation parameters, picks the mode,
 * renders the QR image and runs VerifyAndValidateAsync. It then sets the reactive flags and texts
 * the page binds to. Failure reasons come from two static helpers: in validator mode they go
 * straight into ValidationReasons, while in wallet mode they are kept in walletInfoMessages until
 * Warning passes them to a popup. All four commands share the CanNavigate gate, which each handler
 * closes while its navigation runs.
 */
using DGC.Contract;
using DGC.Contract.Model;
using Prism.Commands;
using Prism.Navigation;
using QRCoder;
using Shiny;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using DGC.Client.Mobile.ViewModel.Models;
using DGC.Client.Mobile.ViewModel.Core;
using ReactiveUI.Fody.Helpers;
using System.Threading.Tasks;
using QRCode = DGC.Contract.Model.QRCode;

namespace DGC.Client.Mobile.ViewModel
{
    public class ValidationPageViewModel : ViewModelBase
    {
        private readonly IDGCDataProvider _dgcDataProvider;
        /// <summary>
        /// Set in OnNavigatedTo and read by Warning to pick the popup parameters. Until the first
        /// navigation with parameters, it holds the enum's default value.
        /// </summary>
        private AppType appType;

        /// <summary>
        /// Kept so that Accept can store the same full code string that was shown and verified.
        /// </summary>
        private QRCode code;
        /// <summary>
        /// Filled only in wallet mode when verification or rules fail. Warning joins its entries
        /// with ";" into a single "info" parameter, so two messages "A" and "B" travel as "A;B".
        /// </summary>
        private List<string> walletInfoMessages;

        public ICommand BackCommand { get; set; }
        public ICommand AcceptCommand { get; set; }
        public ICommand DenyCommand { get; set; }
        public ICommand ExpiredWarningCommand { get; set; }

        [Reactive]
        public string Header { get; set; }

        [Reactive]
        public ImageSource QRImage { get; set; }

        [Reactive]
        public bool IsCertificateValid { get; set; }

        [Reactive]
        public bool VerifyingInProgress { get; set; }

        [Reactive]
        public bool ShowPersonalDetails { get; set; }

        [Reactive]
        public bool ShowCertificateDetails { get; set; }

        [Reactive]
        public bool ShowValidationRuleWarning { get; set; }

        [Reactive]
        public bool ShowExpiredWarning { get; set; }

        [Reactive]
        public bool ShowExpiredWarningBar { get; set; }

        [Reactive]
        public string ExpiredWarningBarMessage { get; set; }

        [Reactive]
        public IEnumerable<string> ValidationReasons { get; set; }

        [Reactive]
        public bool ShowWaitingIcon { get; set; }

        [Reactive]
        public bool ShowValidationFailed { get; set; }

        [Reactive]
        public bool ShowBottomBack { get; set; }

        [Reactive]
        public bool ShowConfirmation { get; set; }

        [Reactive]
        public string ValidationResultText { get; set; }

        [Reactive]
        public DGCViewModel DGC { get; set; }

        /// <summary>
        /// Observed by all four commands. Each handler sets it false for the length of its
        /// navigation and restores it in finally, so a second tap cannot start another navigation
        /// while one is pending.
        /// </summary>
        [Reactive]
        public bool CanNavigate { get; set; }

        public ValidationPageViewModel(BaseServices baseServices, IDGCDataProvider dgcDataProvider)
            : base(baseServices)
        {
            // The page starts in the busy state with the waiting icon shown, until OnNavigatedTo
            // finishes.
            VerifyingInProgress = true;
            CanNavigate = true;
            walletInfoMessages = new List<string>();
            Title = "Verifier Main Page";
            _dgcDataProvider = dgcDataProvider;
            ShowWaitingIcon = true;
            BackCommand = new DelegateCommand(async () => await Back()).ObservesCanExecute(() => CanNavigate);

            AcceptCommand = new DelegateCommand(async () => await Accept()).ObservesCanExecute(() => CanNavigate);
            DenyCommand = new DelegateCommand(async () => await Deny()).ObservesCanExecute(() => CanNavigate);
            ExpiredWarningCommand = new DelegateCommand(async () => await Warning()).ObservesCanExecute(() => CanNavigate);

            // Hooks the view model's own change notifications so that a change in connectivity can
            // trigger a data refresh.
            PropertyChanged += ValidationPageViewModel_PropertyChanged; 
        }

        /// <summary>
        /// Reacts only when IsOnline changes and is now true, resolving the data provider from
        /// ShinyHost and refreshing with false as its argument.
        /// </summary>
        private async void ValidationPageViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsOnline))
            {
                if (IsOnline)
                {
                    IDGCDataProvider _dgcDataProvider = ShinyHost.Resolve<IDGCDataProvider>();
                    await _dgcDataProvider.RefreshData(false);
                }
            }
        }

        private async Task Warning()
        {
            try
            {
                // The discard only swallows the value of the assignment; the real effect is
                // disabling every command until finally runs.
                _ = CanNavigate = false;
                // Wallet mode sends the joined failure messages and adds "showexpired" only when
                // the provider requires a refresh, while validator mode always sends "showexpired"
                // and no info.
                switch (appType)
                {
                    case AppType.Wallet:
                        var stringInfo = string.Join(";", walletInfoMessages);
                        var p1 = new NavigationParameters
                        {
                            { "info", stringInfo }
                        };
                        IDGCDataProvider _dgcDataProvider = ShinyHost.Resolve<IDGCDataProvider>();
                        if (_dgcDataProvider.IsRefreshRequired()) p1.Add("showexpired", "");
                        await Services.NavigationService.NavigateAsync("ExpiredWarningPopup", p1);
                        break;
                    case AppType.Validator:
                        var p2 = new NavigationParameters
                        {
                            { "showexpired", "" }
                        };
                        await Services.NavigationService.NavigateAsync("ExpiredWarningPopup", p2);
                        break;
                }
            }
            finally
            {
                _ = CanNavigate = true;
            }
        }

        private async Task Accept()
        {
            try
            {
                _ = CanNavigate = false;

                IUserDGCStorageService _storageService = ShinyHost.Resolve<IUserDGCStorageService>();
                // Stores the current code with a UTC timestamp, then returns to the previous page
                // without parameters.
                _storageService.AddUserDGC(new UserDGCStorage(DateTime.UtcNow, code.FullCode));
                await Services.NavigationService.GoBackAsync();
            }
            finally
            {
                _ = CanNavigate = true;
            }
        }
        private async Task Deny()
        {
            try
            {
                _ = CanNavigate = false;

                // Deny differs from Back only in passing continueScanning = "yes" to the page it
                // returns to.
                NavigationParameters navParam = new NavigationParameters
    {
        { "continueScanning", "yes" }
    };
                await Services.NavigationService.GoBackAsync(navParam);
            }
            finally
            {
                _ = CanNavigate = true;
            }
        }

        private async Task Back()
        {
            try
            {
                _ = CanNavigate = false;
                await Services.NavigationService.GoBackAsync();
            }
            finally
            {
                _ = CanNavigate = true;
            }
        }

        /// <summary>
        /// Overridden with an empty body, so leaving the page triggers no cleanup or state change.
        /// </summary>
        protected override void OnNavigatedFrom(INavigationParameters navParam) { }
        protected override async void OnNavigatedTo(INavigationParameters navParam)
        {
            // The "as" casts give null when a value is not of the expected type. The early return
            // below then leaves the page in its initial busy state if none of the three is
            // present.
            QRCode validate = navParam["validate"] as QRCode;
            UserDGCWrapper preview = navParam["preview"] as UserDGCWrapper;
            QRCode addNew = navParam["add"] as QRCode;

            if (validate is null && preview is null && addNew is null) return; // nothing to do

            VerifyingInProgress = true;
            // Any "validate" code means validator mode; otherwise the page is in wallet mode, for
            // either a new "add" code or a stored "preview".
            appType = validate != default ? (AppType.Validator) : (AppType.Wallet);
            // Precedence is validate, then add, then a code rebuilt from the preview's stored QR
            // string, so preview is only dereferenced when both others are null.
            QRCode code = validate ?? addNew ?? QRCode.Create(preview.Source.QRString);

            this.code = code;

            // The image is rendered before the awaited verification, so it is visible while the
            // check runs.
            createQR(code);

            IDGCValidation validation = ShinyHost.Resolve<IDGCValidation>();

            bool verificationSuccess = false;
            IDGCDataProvider _dgcDataProvider = ShinyHost.Resolve<IDGCDataProvider>();

            bool showWarningButton = false;

            if (appType == AppType.Validator)
            {
                IsCertificateValid = false;
                ShowPersonalDetails = true;

                // In this branch validate and code are the same object.
                ValidationResult verifyResult = await validation.VerifyAndValidateAsync(validate, "RS");
                var success = verifyResult.Success;

                if (success)
                {
                    IsCertificateValid = true;
                    ShowPersonalDetails = true;

                    DGCJson json = validation.GetContent(code);

                    DGC = await DGCViewModel.Create(json, appType);
                    ValidationResultText = "Валидан сертификат";

                }
                else
                {
                    IsCertificateValid = false;
                    ShowPersonalDetails = false;
                    ShowValidationFailed = true;
                    ValidationResultText = "Невалидан сертификат";

                }
                ShowWaitingIcon = false;

                verificationSuccess = verifyResult.VerificationSuccess;


                ShowConfirmation  = false;

                List<string> reasons = new List<string>();

                // Two failure cases are told apart. If the signature or verification failed, a
                // single status message is used. If verification passed but the business rules
                // failed, a generic line comes first, followed by one line per failed rule.
                if (!IsCertificateValid)
                {
                    ShowValidationFailed = true;

                    if (!verifyResult.VerificationSuccess)
                    {
                        ConvertVerificationFailedToText(verifyResult, reasons);
                    }
                    else
                    {
                        reasons.Add("Валидација није успела.");

                        
                        var failedDescriptions = GetFailedValidators(verifyResult);
                        reasons.AddRange(failedDescriptions);
                    }
                    ValidationReasons = reasons;
                }
                else ShowValidationFailed = false;

                // Only validator mode shows this bar. Its text depends on connectivity: offline
                // asks the user to check the connection, online says the server cannot be reached
                // now.
                if (_dgcDataProvider.IsRefreshRequired())
                {
                    ExpiredWarningBarMessage = "";
                    if (!IsOnline) ExpiredWarningBarMessage = "Молимо проверите интернет конекцију!";
                    else ExpiredWarningBarMessage = "Тренутно није могуће повезати се на сервер, молимо покушајте касније.";
                    ShowExpiredWarningBar = true;

                }
            }
            else if (appType == AppType.Wallet)
            {
                IsCertificateValid = false;
                ShowPersonalDetails = true;
                ShowCertificateDetails = true;
                ShowWaitingIcon = false;

                // Wallet mode shows the details before verifying: a preview's already decoded
                // content is preferred, and otherwise the code is decoded.
                DGCJson json = preview?.DGC ?? validation.GetContent(code);

                DGC = await DGCViewModel.Create(json, appType);
                Header = DGCTitle.GetName(json);

                // The accept/deny confirmation appears only for a newly added code, not for a
                // stored preview.
                ShowConfirmation = addNew is object;

                ValidationResult verifyResult = await validation.VerifyAndValidateAsync(code, "RS");
                // IsCertificateValid was forced false above and is set here only after the details
                // are on screen.
                IsCertificateValid = verifyResult.Success;


                if (IsCertificateValid)
                {
                    ValidationResultText = "Валидан сертификат";
                    ShowValidationRuleWarning = true;
                }
                else
                {
                    // Cleared so that messages from an earlier navigation do not pile up in the
                    // popup.
                    walletInfoMessages.Clear();

                    if (!verifyResult.VerificationSuccess)
                    {
                        ConvertVerificationFailedToText(verifyResult, walletInfoMessages);
                    }
                    else
                    {
                        walletInfoMessages.Add("Валидација правила није успела.");

                        
                        var failedDescriptions = GetFailedValidators(verifyResult);
                        walletInfoMessages.AddRange(failedDescriptions);
                    }

                    ValidationResultText = "Невалидан сертификат";
                    showWarningButton = true;
                }

                verificationSuccess = verifyResult.VerificationSuccess;
            }

            // In wallet mode the warning button shows when validation failed or a refresh is
            // required. In validator mode only the refresh check can turn it on.
            ShowExpiredWarning = showWarningButton || _dgcDataProvider.IsRefreshRequired();

            // ShowConfirmation is false in validator mode, so the bottom back button always shows
            // there, and in wallet mode it is hidden only while accept/deny are offered.
            ShowBottomBack = !ShowConfirmation;
            VerifyingInProgress = false;
        }

        /// <summary>
        /// Encodes the full code string with error correction level M and 20 pixels per module into
        /// PNG bytes. The stream factory makes a new MemoryStream over the same bytes on each call,
        /// so the image can be loaded more than once.
        /// </summary>
        private void createQR(QRCode code)
        {
            var qrGenerator = new QRCodeGenerator();
            var qrCodeData = qrGenerator.CreateQrCode(code.FullCode, QRCodeGenerator.ECCLevel.M);
            var qrCode = new PngByteQRCode(qrCodeData);
            byte[] qrCodeBytes = qrCode.GetGraphic(20);

            QRImage = ImageSource.FromStream(() => new System.IO.MemoryStream(qrCodeBytes));

        }

        /// <summary>
        /// Maps each rule with IsPassed == false to one line. The description is looked up in "sr"
        /// first, then "en", matching the lower-cased Language, with a placeholder if neither
        /// exists. A rule with no descriptions gives an empty description. Example: rule "R1" with
        /// only an English text "Too old" yields "Too old (Правило: R1)".
        /// </summary>
        internal static string[] GetFailedValidators(ValidationResult verifyResult)
        {
            var failedRules = verifyResult.RulesResults.CheckedRules.Where(x => x.IsPassed == false).ToList();
            Func<RuleCheckResult, string> getDescription = rl =>
            {
                var description = "";
                if (rl.Rule.Description?.Any() == true)
                {
                    Func<string, IEnumerable<DGCBusinessRuleDescription>, string> getDescriptionInCountry = (country, dgcDesc) =>
                    {
                        var first = dgcDesc.FirstOrDefault(x => x.Language.ToLower() == country);
                        if (first != default)
                            return first.Description;
                        return default;
                    };
                    description = getDescriptionInCountry?.Invoke("sr", rl.Rule.Description);
                    if (description is null) description = getDescriptionInCountry?.Invoke("en", rl.Rule.Description);
                    if (description is null) description = "<No description>";
                }

                var reason = rl.FailReason;
                if (string.IsNullOrEmpty(reason)) reason = "";
                else reason = ":[" + reason + "]";

                var oneMessage = description + " (Правило: " + rl.Rule.Identifier + ")";
                return oneMessage;
            };

            var failedDescriptions = failedRules.Select(x => getDescription(x)).ToArray();
            return failedDescriptions;
        }

        /// <summary>
        /// Adds exactly one message, wrapping the status text in a fixed sentence. A status not
        /// listed in the switch leaves failReason empty, so the sentence ends with empty
        /// parentheses.
        /// </summary>
        internal static void ConvertVerificationFailedToText(ValidationResult verifyResult, List<string> messages)
        {
            string failReason = "";
            switch (verifyResult.VerificationStatus)
            {
                case VerificationStatus.InvalidSignature:
                    {
                        failReason = "Потпис није исправан";
                        break;
                    }
                case VerificationStatus.CertificateNotMatched:
                    {
                        failReason = "Није пронађен одговарајући сертификат - QR код је можда застарео";
                        break;
                    }
                case VerificationStatus.CertificatesNotStored:
                    {
                        failReason = "Није пронађен ниједан сертификат";
                        break;
                    }
                case VerificationStatus.DGCExpired:
                    {
                        failReason = "Дигитални зелени сертификат је истекао";
                        break;
                    }
                case VerificationStatus.IsNotDGC:
                    {
                        failReason = "Сертификат није ЕУ Дигитални зелени сертификат";
                        break;
                    }
                case VerificationStatus.DGCFormatError:
                    {
                        failReason = "Неисправан формат Дигиталног зеленог сертификата";
                        break;
                    }
                case VerificationStatus.Other:
                    {
                        failReason = $"...";
                        break;
                    }
            }
                                    
            var reason = $"Верификација QR кода није успела ({failReason}).";
            messages.Add(reason);
        }
    }
}
