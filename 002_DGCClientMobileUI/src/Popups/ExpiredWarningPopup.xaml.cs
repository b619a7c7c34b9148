/*
 * Popup page built entirely from its compiled XAML markup, with no behaviour of its own.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DGC.Client.Mobile.UI.Popups
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class ExpiredWarningPopup : PopupPage
    {
        public ExpiredWarningPopup()
        {
            // Builds the content defined in the XAML markup.
            InitializeComponent();
        }
    }
}
