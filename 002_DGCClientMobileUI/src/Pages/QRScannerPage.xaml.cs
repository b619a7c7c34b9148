/*
 * A page that reads barcodes from the camera scanner and checks them as DGC certificates. The
 * handler qr_detected goes through the detected barcodes in order and wraps each display value in
 * a QRCode model. For the first one that DGCService.IsDGC accepts, it resolves IDGCValidation from
 * the Shiny host, verifies it against a fixed country code, shows the result in an alert and
 * closes the modal page. The handler qrDetected instead passes the event to the view model's
 * command. Each time the page appears, it also builds a QR image as PNG bytes.
 */
using DGC.Client.Mobile.ViewModel;
using DGC.Validation.Services;
using QRCoder;
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DGC.Contract;
using System.Collections.Generic;
using DGC.Contract.Model;
using Shiny;

namespace DGC.Client.Mobile.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRScannerPage : ContentPage
    {
        public QRScannerPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            showImg();
        }

        /// <summary>
        /// Encodes a fixed payload at error-correction level M into QR data, then renders it as PNG
        /// bytes at 20 pixels per module.
        /// </summary>
        private void showImg()
        {
#pragma warning disable CS0618 // Typ oder Element ist veraltet
            QRCodeGenerator qrGenerator = new ();
#pragma warning restore CS0618 // Typ oder Element ist veraltet
            string encodingString = "NCFJ60EG0/3WUWGSLKH47GO04724724724729CK+500XKFJCCMA3F362IJA93F3S*7XJPY50.FK6ZK7:EDOLOPCW8FHZA1+9LZAZM81G7CA6QX8DC9*96DL6/W6P/54N8BT9*96AIA+0A4B7L7BDY8E6A *8G4752BUPC1JCWY8FVCPD0LVC6JD846Y96E465W5VX6+EDXVET3E5$CSUE6O9NPCSW5F/DBWENWE4WEB$D% D3IA4W5646946%96X47.JCP9EJY8L/5M/5546.96D463KC.SC4KCD3DX47B46IL6646H*6Z/E5JD%96IA74R6646407GVC*JC1A62:63W5NW6*96TPCBEC7ZKW.C:-C*EDOPCHPCI3DU2DTED7EC*VDLPCG/D:-C5C9ZM8GN8I3D9WEUY9269:B9S1AO/EZKEZ96446256V50JD858F*V4QFT85OW8JX 2$BNC2J W3FCOS0AH9U.7LGJ5/MTF4Q%MBUHHELH9WJX+UECE 59B%F E6T2N.ZP+%C TGIGQ.-3Y E3-48-TR2WIST DGAR06LPG PM/M6CM.4WTQGX91$:G./K/%F8:36QR-CTQ0U466AATQ1L25GR/SFWOU*2IQDO+LJQJZSK6TN02IZSUR NYF3SKLDO7E5DUWOM-PBF5GRIFCW/19/PR E1BYQJR8F2I+UAF5B4LDJ6MI$5%1KZ+7HSHZ9Q7HL/.A3FO 1W8YDC80KACU1P2WTLF1FQPJAGGBI:Q5*RTD:72M5N7MX5NAF9 ZHZI8X-O0.6PMUWEQ-XC IFTZAM4IDM2U$4OSNBT8E35117TB2$7R";
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(encodingString, QRCodeGenerator.ECCLevel.M);
            PngByteQRCode qrCode = new PngByteQRCode(qrCodeData);
            byte[] qrCodeImage = qrCode.GetGraphic(20);
        }

        private async void qr_detected(object sender, GoogleVisionBarCodeScanner.OnDetectedEventArg e)
        {
            List<GoogleVisionBarCodeScanner.BarcodeResult> barcodeResults = e.BarcodeResults;

            var text = string.Empty;
            // Results are tried in the order the scanner reports them. If none passes IsDGC, no
            // alert is shown and the page stays open.
            for (var i = 0; i < barcodeResults.Count; i++)
            {
                text = barcodeResults[i].DisplayValue;
                DGC.Contract.Model.QRCode validation = DGC.Contract.Model.QRCode.Create(text);
                var testQR = "HC1:NCFJ60EG0/3WUWGSLKH47GO04724724724729CK+500XKFJCCMA3F362IJA93F3S*7XJPY50.FK6ZK7:EDOLOPCW8FHZA1+9LZAZM81G7CA6QX8DC9*96DL6/W6P/54N8BT9*96AIA+0A4B7L7BDY8E6A *8G4752BUPC1JCWY8FVCPD0LVC6JD846Y96E465W5VX6+EDXVET3E5$CSUE6O9NPCSW5F/DBWENWE4WEB$D% D3IA4W5646946%96X47.JCP9EJY8L/5M/5546.96D463KC.SC4KCD3DX47B46IL6646H*6Z/E5JD%96IA74R6646407GVC*JC1A62:63W5NW6*96TPCBEC7ZKW.C:-C*EDOPCHPCI3DU2DTED7EC*VDLPCG/D:-C5C9ZM8GN8I3D9WEUY9269:B9S1AO/EZKEZ96446256V50JD858F*V4QFT85OW8JX 2$BNC2J W3FCOS0AH9U.7LGJ5/MTF4Q%MBUHHELH9WJX+UECE 59B%F E6T2N.ZP+%C TGIGQ.-3Y E3-48-TR2WIST DGAR06LPG PM/M6CM.4WTQGX91$:G./K/%F8:36QR-CTQ0U466AATQ1L25GR/SFWOU*2IQDO+LJQJZSK6TN02IZSUR NYF3SKLDO7E5DUWOM-PBF5GRIFCW/19/PR E1BYQJR8F2I+UAF5B4LDJ6MI$5%1KZ+7HSHZ9Q7HL/.A3FO 1W8YDC80KACU1P2WTLF1FQPJAGGBI:Q5*RTD:72M5N7MX5NAF9 ZHZI8X-O0.6PMUWEQ-XC IFTZAM4IDM2U$4OSNBT8E35117TB2$7R";

                bool success = testQR == text;
                // Only a Success status goes on to full verification. Any other status sends the
                // loop to the next barcode.
                VerificationStatus verifyResult = DGCService.IsDGC(validation);
                if (verifyResult == VerificationStatus.Success)
                {

                    // The service is resolved from the Shiny container on each successful
                    // detection rather than stored on the page.
                    IDGCValidation validationSv = Shiny.ShinyHost.Resolve<IDGCValidation>();
                    var country = "RS";
                    // The country code "RS" is passed as written, so validation rules are always
                    // taken for that code.
                    var validationResult = await validationSv.VerifyAndValidateAsync(validation, country);
                    await DisplayAlert("Decoded", validationResult.Success ? "SUCCESS" : "FAILED", "OK");
                    // Runs only after the user dismisses the alert, and assumes this page was
                    // pushed modally.
                    await Navigation.PopModalAsync();
                    // Stops the loop, so when several valid codes appear in one frame only the
                    // first is validated.
                    break;
                }
                else
                {
                    validation = null;
                    text = null;
                }
            }
        }

        /// <summary>
        /// Requires BindingContext to be a QRScannerPageViewModel. A null context fails with
        /// NullReferenceException, and another type fails with InvalidCastException.
        /// </summary>
        private void qrDetected(object sender, GoogleVisionBarCodeScanner.OnDetectedEventArg e)
        {
            ((QRScannerPageViewModel)BindingContext).DetectedQRCommand.Execute(e);
        }
    }
}
