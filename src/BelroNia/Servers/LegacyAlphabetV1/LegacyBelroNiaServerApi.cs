/*
 * Models the first legacy metadata JSON, launcher info plus a file list, and fetches it from a
 * full url through ApiClient. GetSyncFiles turns the listed entries into HTTP sync files.
 */
using FishSyncClient;
using FishSyncClient.Files;

namespace BelroNia.Servers.LegacyAlphabetV1;

public class LauncherMetadata
{
    public DateTimeOffset LastInfoUpdate { get; set; }
    public LauncherInfo? Launcher { get; set; }
    public LauncherFiles? Files { get; set; }

    public IEnumerable<SyncFile> GetSyncFiles(HttpClient httpClient, PathOptions options)
    {
        // A missing Files section yields an empty list instead of throwing.
        return (Files?.Files ?? []).Select(file => file.ToSyncFile(httpClient)).ToList();
    }
}

public class LauncherInfo
{
    public string? StartVersion { get; set; }
    public string? GameServerIp { get; set; }
    public IEnumerable<string> IncludeFiles { get; set; } = [];
    public IEnumerable<string> WhitelistFiles { get; set; } = [];
    public IEnumerable<string> WhitelistDirs { get; set; } = [];
}

public class LauncherFiles
{
    public DateTimeOffset LastUpdate { get; set; }
    public IEnumerable<SyncFileEntry> Files { get; set; } = [];
}

public class LegacyBelroNiaServerApi
{
    private readonly ApiClient _api;

    public LegacyBelroNiaServerApi(ApiClient api)
    {
        _api = api;
    }

    public Task<LauncherMetadata> GetMetadata(string url)
    {
        // The url is used exactly as given; unlike the other APIs, no path is built here.
        return _api.Get<LauncherMetadata>(url);
    }
}
