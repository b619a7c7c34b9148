/*
 * Reports to Apizr whether the device can reach the internet, using the injected
 * Xamarin.Essentials connectivity service.
 */
using Apizr.Connecting;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace DGC.Client.Mobile.Services.Http
{
    public class DefaultConnectivityHandler : IConnectivityHandler
    {
        private readonly IConnectivity _connectivity;

        public DefaultConnectivityHandler(IConnectivity connectivity)
        {
            _connectivity = connectivity;
        }

        public bool IsConnected()
        {
            // Only full internet access counts; local or constrained access returns false.
            return _connectivity.NetworkAccess == NetworkAccess.Internet;
        }
    }
}
