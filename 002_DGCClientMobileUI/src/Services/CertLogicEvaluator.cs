/*
 * Evaluates CertLogic expressions against JSON data by running JavaScript in a hidden web view
 * attached to a "webViewAnchor" StackLayout on the main page. InitializeWebView builds that view,
 * and the page marks it ready by calling the registered action; the Disposing handler clears both
 * so a later call builds a new one. Evaluation runs on the main thread, waits for readiness, then
 * calls the page's evaluate and isTruthy functions.
 */
using DGC.Client.Mobile.UI.Exceptions;
using DGC.Client.Mobile.UI.Views;
using DGC.Contract;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DGC.Client.Mobile.UI.Services
{
    public class CertLogicEvaluator : ICertLogicEvaluator
    {

        #region evaluator

        bool _isInitialized;
        private CustomWebView _webView;

        public async Task<(bool isSuccess, string message)> EvaluateCertLogicExpressionOnDataAsync(string certLogic, string jsonData)
        {
            try
            {
                bool initialized = true;
                string isTruthyResult = null;

                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    // Wait until JavaScript is initialized
                    int initCountDown = 0;
                    // Polls every 500 ms, and each retry is a no-op while a view already exists;
                    // because the check uses post-increment, it gives up on the fourth pass
                    // (counter 3), after about 2 seconds.
                    while (!_isInitialized)
                    {
                        await Task.Delay(500);
                        InitializeWebView();

                        if (initCountDown++ == 3)
                        {
                            initialized = false;
                            break;
                        }
                    }

                    if (initialized)
                    {
                        // Apply the cert logic engine
                        var evaluateCertLogicResult = await _webView.EvaluateJavaScriptAsync($"evaluate(JSON.parse('{EscapeJavaScriptString(certLogic)}'), JSON.parse('{EscapeJavaScriptString(jsonData)}'))");
                        var evaluateResult = evaluateCertLogicResult;

                        // The string returned by evaluate is parsed again as JSON and passed to
                        // isTruthy.
                        var isTruthyCertLogicResult =
                            await _webView.EvaluateJavaScriptAsync($"isTruthy(JSON.parse('{EscapeJavaScriptString(evaluateResult)}'))");
                        isTruthyResult = isTruthyCertLogicResult;
                    }
                });

                if (!initialized) return (false, "Cannot initialize evaluator engine.");

                // Only the exact string "true" counts as success; otherwise the raw isTruthy
                // result becomes the message.
                var success = isTruthyResult == "true";
                return (success, success ? null : isTruthyResult);
            }
            catch (Exception ex)
            {
                // The exception is reported, then rethrown with its stack intact.
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        public async Task InitializeAsync()
        {
            try
            {
                await Device.InvokeOnMainThreadAsync(InitializeWebView);
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        void InitializeWebView()
        {
            // A web view still loading its page is waited for, not replaced.
            if (!_isInitialized && _webView is null)
            {
                var webViewAnchor = Prism.PrismApplicationBase.Current.MainPage.FindByName<StackLayout>("webViewAnchor");
                if (webViewAnchor is null)
                    throw new WebViewNotFoundException("webViewAnchor not found on MainPage.");

                // Create webview
                _webView = new CustomWebView
                {
                    IsVisible = false,
                    Uri = "certlogic.html"
                };

                // Event handling
                _webView.Disposing += WebViewDisposing;

                // Register action(s) invocable from JavaScript
                _webView.RegisterAction(data =>
                {
                    // The callback's data is ignored; the call alone signals the page is ready.
                    _isInitialized = true;
                });

                // Attach webview
                webViewAnchor.Children.Add(_webView);
            }
        }

        /// <summary>
        /// Backslashes are replaced first so those added for quotes and line breaks are not
        /// doubled; the result fits inside a single-quoted JavaScript literal.
        /// </summary>
        static string EscapeJavaScriptString(string value)
        {
            if (value is null) return value;
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        void WebViewDisposing(object? sender, EventArgs e)
        {
            // Resetting both fields lets the next InitializeWebView create and attach a fresh
            // view.
            _webView = null;
            _isInitialized = false;
        }
        #endregion
    }
}
