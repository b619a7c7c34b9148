namespace DGC.Client.Mobile.Contract
{
    /// <summary>
    /// Registered as a singleton by App; no member of it is called in this code base.
    /// </summary>
    public interface IKeyboardMapper
    {
    }

    public class KeyboardMapper : IKeyboardMapper
    {
    }
}
