/*
 * Provider for version-1 launcher metadata: the first matching config's endpoint is fetched and
 * converted. Convert is static, so BelroNiaHubSyncServer reuses it for hub-backed legacy servers.
 */
using System.IO;
using System.Net.Http;
using BelroNia.Configs;
using BelroNia.Servers.LegacyAlphabetV1;
using FishSyncClient;

namespace BelroNia.FishSyncServer;

public class LegacyAlphabetSyncServer(IHttpClientFactory httpClientFactory, 
    IConfigCollection<LegacyBelroNiaServerConfig> configs,
    LegacyBelroNiaServerApi api) : IFishSyncServer
{
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
    private readonly IConfigCollection<LegacyBelroNiaServerConfig> _configs = configs;
    private readonly LegacyBelroNiaServerApi _api = api;

    public async ValueTask<FishSyncerData?> GetSyncerData(string id)
    {
        var endpoint = _configs.GetFirstMatchedConfig(id)?.Endpoint;
        
        // A missing config or an empty endpoint returns null, so other providers get a chance at
        // the id.
        if (string.IsNullOrEmpty(endpoint))
        {
            return null;
        }
        
        var client = _httpClientFactory.CreatePollyClient();
        var metadata = await _api.GetMetadata(endpoint);

        return Convert(client, metadata);
    }
    
    public static FishSyncerData Convert(HttpClient client, LauncherMetadata metadata)
    {
        var result = new FishSyncerData()
        {
            SyncFiles = metadata.GetSyncFiles(client, new PathOptions()),
            AlwaysUpdates = metadata.Launcher?.IncludeFiles ?? [],
            
        };

        // Without a LastUpdate, Version stays "".
        if (metadata.Files?.LastUpdate != null)
        {
            result.Version = metadata.Files.LastUpdate.ToString("o");
        }
        
        var fileNames = metadata.Launcher?.WhitelistFiles ?? [];
        var dirNames = metadata.Launcher?.WhitelistDirs ?? [];
        
        // Whitelisted directories become recursive globs and whitelisted files pass through
        // unchanged. For example, dirs ["config"] and files ["options.txt"] give ["config\**",
        // "options.txt"] on Windows, where the separator is a backslash.
        result.Excludes = dirNames.Select(dir => $"{dir}{Path.DirectorySeparatorChar}**").Concat(fileNames).ToList();

        return result;
    }
}
