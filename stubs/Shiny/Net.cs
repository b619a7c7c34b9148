// Stand-in for Shiny.Net (the Shiny packages are not served): internet status as an observable.
using System;
using System.Reactive.Linq;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Shiny.Net
{
    public static class ConnectivityExtensions
    {
        /// <summary>Whether access is Internet: now on subscribe, then on each ConnectivityChanged.</summary>
        public static IObservable<bool> WhenInternetStatusChanged(this IConnectivity connectivity) =>
            Observable.Create<bool>(observer =>
            {
                EventHandler<ConnectivityChangedEventArgs> handler = (_, e) => observer.OnNext(e.NetworkAccess == NetworkAccess.Internet);
                connectivity.ConnectivityChanged += handler;
                observer.OnNext(connectivity.NetworkAccess == NetworkAccess.Internet);
                return () => connectivity.ConnectivityChanged -= handler;
            });
    }
}
