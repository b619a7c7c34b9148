/*
 * Configures the HTTP client for the gateway API. A retry policy is placed in a policy registry,
 * and Apizr builds a Refit client for IDGCGatewayApi over HttpClientFactory. Whenever the factory
 * creates an HttpClient, it resolves IAppSettings to set the base address and default headers, so
 * the settings must be resolvable by then.
 */
namespace DGC.Client.Mobile.UI.Modules
{
    #region Using Directives

    using System;
    using System.Net.Http;
    using Apizr;
    using DGC.Client.Contract;
    using DGC.Client.Contract.Settings;
    using DGC.Client.Mobile.Services.Http;
    using Microsoft.Extensions.DependencyInjection;
    using Polly;
    using Polly.Extensions.Http;
    using Polly.Registry;
    using Refit;
    using Shiny;

    #endregion

    /// <summary>
    /// A Shiny module.
    /// </summary>
    public class HttpModule : ShinyModule
    {
        public override void Register(IServiceCollection services)
        {
            // policies
            var policyRegistry = new PolicyRegistry
            {
                {
                        "TransientHttpError", HttpPolicyExtensions
                            .HandleTransientHttpError()
                            .WaitAndRetryAsync(new[]
                            {
                                TimeSpan.FromSeconds(1),
                                TimeSpan.FromSeconds(5),
                                TimeSpan.FromSeconds(10)
                            })
                }
            };

            // The policy retries on HttpRequestException, 5xx and 408 responses. It retries three
            // times, waiting 1, 5 and then 10 seconds, so a call makes at most four attempts.
            services
                .AddPolicyRegistry(policyRegistry);

            // apizr wraps HttpClientFactory and Refit
            services.AddApizrFor<IDGCGatewayApi>(optionsBuilder =>
            {
                // Request and response bodies are serialized with Newtonsoft.Json.
                optionsBuilder
                    .WithRefitSettings(new RefitSettings(
                        new NewtonsoftJsonContentSerializer()))
                    .WithConnectivityHandler<DefaultConnectivityHandler>()
                    .ConfigureHttpClientBuilder(httpClientBuilder =>
                    {
                        // add HTTP request settings
                        httpClientBuilder.ConfigureHttpClient((serviceProvider, httpClient) =>
                        {
                            // The settings are read each time a client is created, not once at
                            // registration.
                            var appSettings = serviceProvider.GetRequiredService<IAppSettings>();
                            var dgcgatewayConfiguration = appSettings.DGCGateway;

                            // The Uri constructor throws if BaseAddress is null or not absolute,
                            // which makes client creation fail.
                            httpClient.Timeout = TimeSpan.FromSeconds(30);
                            httpClient.BaseAddress = new Uri(dgcgatewayConfiguration.BaseAddress);

                            // setup headers (an empty "Headers" section binds to null)
                            foreach (var (key, value) in dgcgatewayConfiguration.Headers ?? new())
                            {
                                // Add throws for a malformed header name or for a content header
                                // such as Content-Type.
                                httpClient.DefaultRequestHeaders.Add(key, value);
                            }
                        });
                    });
            });
        }
    }
}
