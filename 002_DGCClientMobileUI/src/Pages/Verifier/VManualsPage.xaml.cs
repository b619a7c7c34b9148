/*
 * Code-behind for a Xamarin.Forms page whose content comes entirely from its compiled XAML markup.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DGC.Client.Mobile.UI.Pages.Verifier
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VManualsPage : ContentPage
    {
        public VManualsPage()
        {
            // Builds the controls declared in the XAML; without this call the page stays empty.
            InitializeComponent();
        }
    }
}
