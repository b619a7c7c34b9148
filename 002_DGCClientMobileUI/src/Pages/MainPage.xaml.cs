/*
 * Renders a fixed string as a QR image whenever the page appears, and handles codes reported by a
 * barcode scanner event. showImg encodes the literal with QRCoder at error-correction level Q into
 * PNG bytes and binds them to the img element. qr_detected checks the scanned results in order;
 * for the first one DGCService accepts, it verifies it, shows the outcome in an alert and closes
 * the modal page.
 */
using QRCoder;
using System;
using System.IO;
using GoogleVisionBarCodeScanner;
using DGC.Contract.Model;
using DGC.Validation.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;

namespace DGC.Client.Mobile.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        #region Constructor
        public MainPage()
        {
            InitializeComponent();
           
        }
        #endregion

        #region Method
       
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Because this runs on every appearance, the image is rebuilt each time the page is
            // shown rather than once at construction.
            showImg();
        }

        private void showImg()
        {
            var strData = "NCFJ60EG0/3WUWGSLKH47GO04724724724729CK+500XKFJCCMA3F362IJA93F3S*7XJPY50.FK6ZK7:EDOLOPCW8FHZA1+9LZAZM81G7CA6QX8DC9*96DL6/W6P/54N8BT9*96AIA+0A4B7L7BDY8E6A *8G4752BUPC1JCWY8FVCPD0LVC6JD846Y96E465W5VX6+EDXVET3E5$CSUE6O9NPCSW5F/DBWENWE4WEB$D% D3IA4W5646946%96X47.JCP9EJY8L/5M/5546.96D463KC.SC4KCD3DX47B46IL6646H*6Z/E5JD%96IA74R6646407GVC*JC1A62:63W5NW6*96TPCBEC7ZKW.C:-C*EDOPCHPCI3DU2DTED7EC*VDLPCG/D:-C5C9ZM8GN8I3D9WEUY9269:B9S1AO/EZKEZ96446256V50JD858F*V4QFT85OW8JX 2$BNC2J W3FCOS0AH9U.7LGJ5/MTF4Q%MBUHHELH9WJX+UECE 59B%F E6T2N.ZP+%C TGIGQ.-3Y E3-48-TR2WIST DGAR06LPG PM/M6CM.4WTQGX91$:G./K/%F8:36QR-CTQ0U466AATQ1L25GR/SFWOU*2IQDO+LJQJZSK6TN02IZSUR NYF3SKLDO7E5DUWOM-PBF5GRIFCW/19/PR E1BYQJR8F2I+UAF5B4LDJ6MI$5%1KZ+7HSHZ9Q7HL/.A3FO 1W8YDC80KACU1P2WTLF1FQPJAGGBI:Q5*RTD:72M5N7MX5NAF9 ZHZI8X-O0.6PMUWEQ-XC IFTZAM4IDM2U$4OSNBT8E35117TB2$7R";

            QRCodeGenerator QrGenerator = new QRCodeGenerator();

            QRCodeData QrCodeInfo = QrGenerator.CreateQrCode(strData, QRCodeGenerator.ECCLevel.Q);

            PngByteQRCode qrCode = new PngByteQRCode(QrCodeInfo);
            // Each QR module is drawn 20 pixels wide in the resulting PNG.
            byte[] qrCodeBytes = qrCode.GetGraphic(20);

            // The factory lambda opens a new stream over the same bytes each time the image source
            // is read.
            this.img.Source = ImageSource.FromStream(() => new MemoryStream(qrCodeBytes));
        }

       

        private async void qr_detected(object sender, OnDetectedEventArg e)
        {
                       
            List<BarcodeResult> lstQrCodeResult = e.BarcodeResults;
            var result = string.Empty;
            for (var i = 0; i < lstQrCodeResult.Count; i++)
            {
                result = lstQrCodeResult[i].DisplayValue;

                var QR = DGC.Contract.Model.QRCode.Create(result);

                var isDGC = DGCService.IsDGC(QR);
                // Results that fail this check are skipped, so if none passes, no alert appears
                // and the page stays open.
                if (isDGC == VerificationStatus.Success)
                {
                    var ValidateResult = await DGCService.VerifyAndValidate(QR, "RS");
                    var result1 = ValidateResult.Success;
                    await DisplayAlert("Decoded", result1 ? "SUCCESS" : "FAILED", "OK");
                    await Navigation.PopModalAsync();
                    // Stopping after the first accepted code means one alert and one pop per
                    // detection event.
                    break;
                }
            }
        }
        
        #endregion
    }
}
