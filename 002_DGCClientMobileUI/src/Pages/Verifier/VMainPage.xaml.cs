/*
 * Code-behind for a page whose constructor only builds its XAML-compiled layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DGC.Client.Mobile.UI.Pages.Verifier
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VMainPage : ContentPage
    {
        public VMainPage()
        {
            // Without this call, none of the XAML-defined content is created.
            InitializeComponent();
        }
    }
}
