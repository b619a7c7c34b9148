/*
 * A popup page for Rg.Plugins.Popup whose constructor only loads its XAML, which is compiled at
 * build time.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DGC.Client.Mobile.UI.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmationPopup : PopupPage
    {
        public ConfirmationPopup()
        {
            InitializeComponent();
        }
    }
}
