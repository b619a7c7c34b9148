/*
 * Sets up each content page Prism creates. After the base behaviors, it turns on the iOS safe area
 * and hides the navigation bar. On iOS only, it also colors the status bar from the app's
 * PrimaryBackgroundColor resource.
 */
using DGC.Client.Mobile.Contract.UI;
using Prism.Behaviors;
using Shiny;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace DGC.Client.Mobile.UI
{
    public class CustomPageBehaviorFactory : PageBehaviorFactory
    {
        protected override void ApplyContentPageBehaviors(ContentPage page)
        {
            base.ApplyContentPageBehaviors(page);

            page.On<iOS>().SetUseSafeArea(true);
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(page, false);

            if (Device.RuntimePlatform == "iOS")
            {
                var sbService = ShinyHost.Resolve<IStatusBarStyleManager>();
                // The cast fails if PrimaryBackgroundColor is absent or not a Color.
                sbService.SetColoredStatusBar(((Color)Prism.PrismApplicationBase.Current.Resources["PrimaryBackgroundColor"]).ToHex());
            }
        }
    }
}
