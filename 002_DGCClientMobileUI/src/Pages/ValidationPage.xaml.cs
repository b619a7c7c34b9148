/*
 * Xamarin.Forms page built from its XAML markup, with no extra logic when it appears.
 */
using Xamarin.Forms;

namespace DGC.Client.Mobile.UI.Pages
{
    public partial class ValidationPage : ContentPage
    {
        public ValidationPage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

        }
    }
}
