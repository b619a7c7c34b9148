namespace DGC.Client.Mobile.Contract.Navigation
{
    /// <summary>
    /// Outcome of a navigation command.
    /// </summary>
    public enum NavigationState
    {
        Success,
        Error,
        Cancelled,
    }
}
