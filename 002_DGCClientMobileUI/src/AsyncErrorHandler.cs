/*
 * Static sink for exceptions; DGCGoBackExtension passes caught navigation errors here before
 * rethrowing them.
 */
#pragma warning disable CA1812 // Non-accessed class
using System;

namespace DGC.Client.Mobile.UI
{
    public static class AsyncErrorHandler
    {
        public static void HandleException(Exception exception)
        {
        }
    }
}
#pragma warning restore CA1812 // Unused class
