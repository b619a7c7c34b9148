/*
 * Code-behind for a XAML-compiled content view; the constructor loads its markup through
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DGC.Client.Mobile.UI.Views.Verifier
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CertificateValid : ContentView
    {
        public CertificateValid()
        {
            InitializeComponent();
        }
    }
}
