using DGC.Contract.Settings.Model;
using System.Net.Http;
using System.Threading.Tasks;

namespace DGC.Client.Services.Http
{
    /// <summary>
    /// A custom middleware for Apizr to delegate additional headers processing
    /// </summary>
    public class AuthHttpClientHandler : HttpClientHandler
    {
        private readonly DGCGatewayConfiguration _configuration;

        public AuthHttpClientHandler(DGCGatewayConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Adds every configured header to each outgoing request. Headers.Add throws for content
        /// headers and other invalid names, so the configuration may only hold request headers.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            // Intercept each verb request to add headers
            foreach (var (key, value) in _configuration.Headers)
            {
                request.Headers.Add(key, value);
            }

            // Handle requests
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
