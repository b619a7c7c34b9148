/*
 * Defines an exception for a missing web view, offering the standard constructors that forward
 * message and inner exception to Exception.
 */
namespace DGC.Client.Mobile.UI.Exceptions
{
    using System;

    public class WebViewNotFoundException : Exception
    {
        public WebViewNotFoundException()
        {
        }

        public WebViewNotFoundException(string message) : base(message)
        {
        }

        public WebViewNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
