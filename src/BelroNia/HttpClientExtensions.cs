/*
 * Registers a named HttpClient that retries transient HTTP failures, and creates clients of that
 * name from the factory.
 */
using Microsoft.Extensions.DependencyInjection;
using Polly;
using Polly.Extensions.Http;

namespace BelroNia;

public static class HttpClientExtensions
{
    public const string PollyClientName = "polly";

    public static void AddPollyHttpClient(this IServiceCollection @this)
    {
        // Transient failures are network errors, 5xx responses and 408 responses. There are three
        // retries, waiting 200, 400 and 600 ms, so four attempts at most.
        @this.AddHttpClient(PollyClientName)
            .AddPolicyHandler(HttpPolicyExtensions
                .HandleTransientHttpError()
                .WaitAndRetryAsync(3, retry => TimeSpan.FromMilliseconds(200 * retry)));
    }

    public static HttpClient CreatePollyClient(this IHttpClientFactory @this)
    {
        return @this.CreateClient(PollyClientName);
    }
}
