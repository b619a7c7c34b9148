/*
 * Two-value enum separating the wallet app from the validator app; DGCViewModel stores it.
 */
namespace DGC.Client.Mobile.ViewModel
{
    public enum AppType
    {
        Wallet,
        Validator,
    }
}
