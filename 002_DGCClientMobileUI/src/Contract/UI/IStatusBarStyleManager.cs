namespace DGC.Client.Mobile.Contract.UI
{
    /// <summary>
    /// Colours the status bar; CustomPageBehaviorFactory calls it on iOS only, where the iOS
    /// platform code registers it.
    /// </summary>
    public interface IStatusBarStyleManager
    {
        void SetColoredStatusBar(string hexColor);
    }
}
