/*
 * Models the second legacy metadata JSON, launcher info with SRV and path lists plus a file list.
 * It fetches one JSON document per instance through ApiClient.
 */
using BelroNia.Servers.LegacyAlphabetV1;
using FishSyncClient;
using FishSyncClient.Files;

namespace BelroNia.Servers.LegacyAlphabetV2;

public class LauncherMetadataV2
{
    public LauncherInfoV2? Launcher { get; set; }
    public LauncherFiles? Files { get; set; }

    public IEnumerable<SyncFile> GetSyncFiles(HttpClient httpClient, PathOptions options)
    {
        // A missing Files section yields an empty list, and ToList builds each sync file once.
        return (Files?.Files ?? []).Select(file => file.ToSyncFile(httpClient)).ToList();
    }
}

public class LauncherInfoV2
{
    public string? StartVersion { get; set; }
    public string? GameServerIp { get; set; }
    public bool EnableSRVResolving { get; set; }
    public IEnumerable<string> AlwaysUpdates { get; set; } = [];
    public IEnumerable<string> Excludes { get; set; } = [];
}

public class LegacyBelroNiaServerApiV2
{
    private readonly ApiClient _api;

    public LegacyBelroNiaServerApiV2(ApiClient api)
    {
        _api = api;
    }

    public Task<LauncherMetadataV2> GetMetadata(string endpoint, string instanceId)
    {
        return _api.Get<LauncherMetadataV2>($"{endpoint.TrimEnd('/')}/{instanceId}.json");
    }
}
