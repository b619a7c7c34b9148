// Stand-in for Apizr (not served): a manager that runs calls on a Refit client whose HttpClient
// comes from IHttpClientFactory, and refuses to send while its connectivity handler says offline.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Apizr.Connecting;
using Microsoft.Extensions.DependencyInjection;
using Refit;

namespace Apizr.Connecting
{
    public interface IConnectivityHandler
    {
        bool IsConnected();
    }
}

namespace Apizr
{
    public interface IApizrManager<TWebApi>
    {
        Task<TResult> ExecuteAsync<TResult>(Func<CancellationToken, TWebApi, Task<TResult>> executeApiMethod, CancellationToken cancellationToken = default);
    }

    public class ApizrManager<TWebApi> : IApizrManager<TWebApi>
    {
        private readonly TWebApi _api;
        private readonly IConnectivityHandler _connectivityHandler;

        public ApizrManager(TWebApi api, IConnectivityHandler connectivityHandler = null)
        {
            _api = api;
            _connectivityHandler = connectivityHandler;
        }

        /// <summary>Throws HttpRequestException (inner IOException) without sending when offline.</summary>
        public async Task<TResult> ExecuteAsync<TResult>(Func<CancellationToken, TWebApi, Task<TResult>> executeApiMethod, CancellationToken cancellationToken = default)
        {
            if (_connectivityHandler != null && !_connectivityHandler.IsConnected())
                throw new HttpRequestException("No network", new IOException("The connectivity handler reports no connection."));
            // The call runs once, straight on the Refit client; Apizr can wrap each call in Polly
            // policies, caching and priority when configured to, which this stub never does.
            return await executeApiMethod(cancellationToken, _api);
        }
    }

    public class ApizrOptionsBuilder
    {
        internal RefitSettings RefitSettings { get; private set; }
        internal Type ConnectivityHandlerType { get; private set; }
        internal Action<IHttpClientBuilder> HttpClientBuilder { get; private set; }

        public ApizrOptionsBuilder WithRefitSettings(RefitSettings refitSettings) { RefitSettings = refitSettings; return this; }

        public ApizrOptionsBuilder WithConnectivityHandler<THandler>() where THandler : IConnectivityHandler { ConnectivityHandlerType = typeof(THandler); return this; }

        public ApizrOptionsBuilder ConfigureHttpClientBuilder(Action<IHttpClientBuilder> httpClientBuilder) { HttpClientBuilder = httpClientBuilder; return this; }
    }

    public static class ApizrServiceCollectionExtensions
    {
        /// <summary>
        /// Registers TWebApi as a Refit client on an IHttpClientFactory client (configured by
        /// ConfigureHttpClientBuilder) and IApizrManager&lt;TWebApi&gt; over it, both transient.
        /// </summary>
        public static IServiceCollection AddApizrFor<TWebApi>(this IServiceCollection services, Action<ApizrOptionsBuilder> optionsBuilder = null) where TWebApi : class
        {
            var options = new ApizrOptionsBuilder();
            optionsBuilder?.Invoke(options);

            var httpClientBuilder = services.AddRefitGeneratedClient<TWebApi>(options.RefitSettings);
            options.HttpClientBuilder?.Invoke(httpClientBuilder);
            services.AddTransient<IApizrManager<TWebApi>>(sp => new ApizrManager<TWebApi>(sp.GetRequiredService<TWebApi>(),
                options.ConnectivityHandlerType == null ? null : (IConnectivityHandler)ActivatorUtilities.GetServiceOrCreateInstance(sp, options.ConnectivityHandlerType)));
            return services;
        }
    }
}
