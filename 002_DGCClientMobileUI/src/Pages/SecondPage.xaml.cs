/*
 * Code-behind for a Xamarin.Forms page whose content is defined in XAML.
 */
using Xamarin.Forms;

namespace DGC.Client.Mobile.UI.Pages
{
    public partial class SecondPage : ContentPage
    {
        public SecondPage()
        {
            // Loads the XAML-defined content; without this call the page is blank.
            InitializeComponent();
        }
    }
}
