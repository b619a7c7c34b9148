// Stand-in for Prism's lifecycle, page dialog, dialog and page behavior API (Prism is not
// served): only the members this code base calls.
using System.Threading.Tasks;
using Prism.AppModel;
using Xamarin.Forms;

namespace Prism.AppModel
{
    public interface IApplicationLifecycleAware
    {
        void OnResume();
        void OnSleep();
    }

    public interface IPageLifecycleAware
    {
        void OnAppearing();
        void OnDisappearing();
    }
}

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
    }

    /// <summary>Shows alerts through Page.DisplayAlert on the page on top.</summary>
    internal class PageDialogService : IPageDialogService
    {
        public Task DisplayAlertAsync(string title, string message, string cancelButton) =>
            PrismApplicationBase.TopPage.DisplayAlert(title, message, cancelButton);

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton) =>
            PrismApplicationBase.TopPage.DisplayAlert(title, message, acceptButton, cancelButton);
    }
}

namespace Prism.Services.Dialogs
{
    /// <summary>Injected by the view models, which call none of its members.</summary>
    public interface IDialogService { }

    internal class DialogService : IDialogService { }
}

namespace Prism.Behaviors
{
    public interface IPageBehaviorFactory
    {
        void ApplyPageBehaviors(Page page);
    }

    /// <summary>
    /// Applied to every page the navigation service creates: forwards Appearing/Disappearing
    /// to an IPageLifecycleAware view model, then lets subclasses add content page behaviors.
    /// </summary>
    public class PageBehaviorFactory : IPageBehaviorFactory
    {
        public virtual void ApplyPageBehaviors(Page page)
        {
            page.Appearing += (s, e) => (page.BindingContext as IPageLifecycleAware)?.OnAppearing();
            page.Disappearing += (s, e) => (page.BindingContext as IPageLifecycleAware)?.OnDisappearing();
            if (page is ContentPage contentPage)
                ApplyContentPageBehaviors(contentPage);
        }

        protected virtual void ApplyContentPageBehaviors(ContentPage page) { }
    }
}
