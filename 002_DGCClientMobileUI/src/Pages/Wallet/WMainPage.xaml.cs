/*
 * Code-behind for a wallet page showing a list of certificates, where taps and delete clicks are
 * passed on to commands of a WMainPageViewModel. Row handlers take the UserDGCWrapper from the
 * tapped element's own BindingContext, and the page's BindingContext must be that view model. The
 * list-item handler instead reads the view model from the sender and picks the item by index.
 */
using DGC.Client.Mobile.ViewModel.Wallet;
using DGC.Contract.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DGC.Client.Mobile.UI.Pages.Wallet
{
    public partial class WMainPage : ContentPage
    {
        public WMainPage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void showImg()
        {
            string DGC_VC_QRCODE = "NCFJ60EG0/3WUWGSLKH47GO04724724724729CK+500XKFJCCMA3F362IJA93F3S*7XJPY50.FK6ZK7:EDOLOPCW8FHZA1+9LZAZM81G7CA6QX8DC9*96DL6/W6P/54N8BT9*96AIA+0A4B7L7BDY8E6A *8G4752BUPC1JCWY8FVCPD0LVC6JD846Y96E465W5VX6+EDXVET3E5$CSUE6O9NPCSW5F/DBWENWE4WEB$D% D3IA4W5646946%96X47.JCP9EJY8L/5M/5546.96D463KC.SC4KCD3DX47B46IL6646H*6Z/E5JD%96IA74R6646407GVC*JC1A62:63W5NW6*96TPCBEC7ZKW.C:-C*EDOPCHPCI3DU2DTED7EC*VDLPCG/D:-C5C9ZM8GN8I3D9WEUY9269:B9S1AO/EZKEZ96446256V50JD858F*V4QFT85OW8JX 2$BNC2J W3FCOS0AH9U.7LGJ5/MTF4Q%MBUHHELH9WJX+UECE 59B%F E6T2N.ZP+%C TGIGQ.-3Y E3-48-TR2WIST DGAR06LPG PM/M6CM.4WTQGX91$:G./K/%F8:36QR-CTQ0U466AATQ1L25GR/SFWOU*2IQDO+LJQJZSK6TN02IZSUR NYF3SKLDO7E5DUWOM-PBF5GRIFCW/19/PR E1BYQJR8F2I+UAF5B4LDJ6MI$5%1KZ+7HSHZ9Q7HL/.A3FO 1W8YDC80KACU1P2WTLF1FQPJAGGBI:Q5*RTD:72M5N7MX5NAF9 ZHZI8X-O0.6PMUWEQ-XC IFTZAM4IDM2U$4OSNBT8E35117TB2$7R";
            QRCoder.QRCodeGenerator qrGenerator = new QRCoder.QRCodeGenerator();
            // Encodes the fixed text with error-correction level M, then renders it as PNG bytes
            // at 20 pixels per module.
            QRCoder.QRCodeData qrCodeData = qrGenerator.CreateQrCode(DGC_VC_QRCODE, QRCoder.QRCodeGenerator.ECCLevel.M);
            QRCoder.PngByteQRCode qrCode = new QRCoder.PngByteQRCode(qrCodeData);
            var bytes = qrCode.GetGraphic(20);
        }

        private void deleteClicked(object sender, System.EventArgs e)
        {
            // Both casts throw InvalidCastException if the row is not bound to a UserDGCWrapper.
            var sendz = (BindableObject)sender;
            var userdgc = (UserDGCWrapper)sendz.BindingContext;
            ((WMainPageViewModel)BindingContext).DeleteDGCCommand.Execute(userdgc);
        }
        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            var sendz = (BindableObject)sender;
            var userdgc = (UserDGCWrapper)sendz.BindingContext;
            ((WMainPageViewModel)BindingContext).PreviewDGCCommand.Execute(userdgc);
        }
        private void tappedItem(object sender, ItemTappedEventArgs e)
        {
            // sender is a converted type from bind in xaml, so get original
            var sendz = (BindableObject)sender;
            // The cast requires the sender's BindingContext to be the view model, not the page.
            var vm = (WMainPageViewModel)sendz.BindingContext;
            var lst = vm.UserCertificates;
            var index = e.ItemIndex;
            // Skips a negative index or one past the end, for example index 3 with three
            // certificates, so lst[index] never throws.
            if (index < 0) return;
            if (lst.Count <= index) return;
            vm.PreviewDGCCommand.Execute(lst[index]);
        }
    }
}
