/*
 * Acts as ReactiveUI's default exception handler. Once Start has run, exceptions routed to RxApp
 * arrive in OnNext, which logs them as critical and then shows a generic alert. The logger factory
 * and dialog service are resolved lazily from the Shiny host, so the first lookup happens when the
 * first exception arrives.
 */
using Microsoft.Extensions.Logging;
using Prism.Services;
using ReactiveUI;
using Shiny;
using System;

namespace DGC.Client.Mobile.UI
{
    /// <summary>
    /// Global error handler for unhandled errors.
    /// Must be registered as a service in a startup file to function
    /// </summary>
    public class RxGlobalExceptionHandler : IObserver<Exception>, IShinyStartupTask
    {
        private readonly Lazy<IPageDialogService> _pageDialogService;
        private readonly Lazy<ILoggerFactory> _loggerFactory;

        public RxGlobalExceptionHandler()
        {
            _pageDialogService = ShinyHost.LazyResolve<IPageDialogService>();
            _loggerFactory = ShinyHost.LazyResolve<ILoggerFactory>();
        }

        /// <summary>
        /// Until this runs, RxApp keeps its previous default handler.
        /// </summary>
        public void Start() => RxApp.DefaultExceptionHandler = this;

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }

        public async void OnNext(Exception ex)
        {
            // Any failure while logging or showing the alert is swallowed, so this async void
            // method does not throw.
            try
            {
                LoggerExtensions.LogCritical(LoggerFactoryExtensions.CreateLogger<RxGlobalExceptionHandler>(_loggerFactory.Value), ex, ex.Message);
                await _pageDialogService.Value.DisplayAlertAsync("Error occurred!", "An error has occurred in the app, sorry for the inconvenience.", "OK");
            }
            catch (Exception)
            {
            }
        }
    }
}
