/*
 * Provider for version-2 metadata, fetched by endpoint and instance id. After Convert, the
 * config's own always-update and exclude lists are appended to the server's.
 */
using BelroNia.Configs;
using BelroNia.Servers;
using BelroNia.Servers.LegacyAlphabetV2;
using FishSyncClient;

namespace BelroNia.FishSyncServer;

public class LegacyAlphabetSyncServerV2(IHttpClientFactory httpClientFactory, 
    IConfigCollection<LegacyBelroNiaServerV2Config> configs,
    LegacyBelroNiaServerApiV2 api) : IFishSyncServer
{
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
    private readonly IConfigCollection<LegacyBelroNiaServerV2Config> _configs = configs;
    private readonly LegacyBelroNiaServerApiV2 _api = api;

    public async ValueTask<FishSyncerData?> GetSyncerData(string id)
    {
        var config = _configs.GetFirstMatchedConfig(id);
        
        // The null-conditional check covers both a missing config and an empty endpoint.
        if (string.IsNullOrEmpty(config?.Endpoint))
        {
            return null;
        }
        
        var client = _httpClientFactory.CreatePollyClient();
        var metadata = await _api.GetMetadata(config.Endpoint, id);

        var result = Convert(client, metadata);

        // Config entries add to the server lists rather than replace them: server excludes
        // ["logs"] plus config ["saves"] give ["logs", "saves"].
        if (config.AlwaysUpdates.Any()) 
        {
            result.AlwaysUpdates = result.AlwaysUpdates.Concat(config.AlwaysUpdates);
        }
        
        if (config.Excludes.Any()) 
        {
            result.Excludes = result.Excludes.Concat(config.Excludes);
        }
        
        return result;
    }
    
    public static FishSyncerData Convert(HttpClient client, LauncherMetadataV2 metadata)
    {
        var result = new FishSyncerData()
        {
            SyncFiles = metadata.GetSyncFiles(client, new PathOptions()),
            AlwaysUpdates = metadata.Launcher?.AlwaysUpdates ?? [],
            Excludes = metadata.Launcher?.Excludes ?? []
        };

        // Version stays "" when the metadata has no LastUpdate.
        if (metadata.Files?.LastUpdate != null)
        {
            result.Version = metadata.Files.LastUpdate.ToString("o");
        }

        return result;
    }
}
