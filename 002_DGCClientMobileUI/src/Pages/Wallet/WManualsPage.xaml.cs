/*
 * Xamarin.Forms page whose layout is defined in XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DGC.Client.Mobile.UI.Pages.Wallet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WManualsPage : ContentPage
    {
        public WManualsPage()
        {
            // Builds the controls declared in XAML; fields for named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
