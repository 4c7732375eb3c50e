/*
 * Reads one server's record from a BelroNia hub. GetServer builds the url and ApiClient fetches,
 * caches and deserializes it into BelroNiaHubResponse.
 */
namespace BelroNia.Servers.BelroNiaHub;

public class BelroNiaHubResponse
{
    public string? Id { get; set; }
    public string? StartVersion { get; set; }
    public bool EnableSRVResolving { get; set; }
    public DateTimeOffset LastUpdatedAt { get; set; }
    public string? Notice { get; set; }
    public string? QuickMultiplayerServer { get; set; }

    // "legacy", "hub", "fish" or "none"
    public string? UpdateServerType { get; set; }
    public string? UpdateServerUrl { get; set; }
    public string? UpdateServerId { get; set; }
    public IEnumerable<string> AlwaysUpdates { get; set; } = [];
    public IEnumerable<string> Excludes { get; set; } = [];
}

public class BelroNiaHubServerApi
{
    private readonly ApiClient _api;

    public BelroNiaHubServerApi(ApiClient api)
    {
        _api = api;
    }

    public Task<BelroNiaHubResponse> GetServer(string baseUrl, string id)
    {
        return _api.Get<BelroNiaHubResponse>($"{baseUrl.TrimEnd('/')}/servers/{id}");
    }
}
