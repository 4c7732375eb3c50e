/*
 * Fetches JSON through the retrying named client and keeps results in FusionCache. The cache key
 * is the result type's name plus the url. The server API classes build the urls and call Get.
 */
using System.Net.Http.Json;
using System.Text.Json;
using BelroNia.Internals;
using ZiggyCreatures.Caching.Fusion;

namespace BelroNia.Servers;

// GET of a JSON response in camelCase, cached by its url
public class ApiClient
{
    /// <summary>
    /// Web defaults read property names case-insensitively, so a JSON "startVersion" fills
    /// StartVersion.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IFusionCache _cache;

    public ApiClient(IHttpClientFactory httpClientFactory, IFusionCache cache)
    {
        _httpClientFactory = httpClientFactory;
        _cache = cache;
    }

    public async Task<T> Get<T>(string url)
    {
        return await _cache.GetOrSetAsync(typeof(T).Name + ":" + url, async ct =>
                   await _httpClientFactory.CreatePollyClient().GetFromJsonAsync<T>(url, JsonOptions, ct),
                   CachePolicies.ApiResponseCache)
               ?? throw new InvalidOperationException("Empty response from " + url);
    }
}
