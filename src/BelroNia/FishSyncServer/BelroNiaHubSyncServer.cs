/*
 * Resolves an instance id to sync data through a hub server. The first matching hub config gives a
 * base URL, and the hub describes which update server backs that id. convert then fetches from
 * that server and maps the result to FishSyncerData.
 */
using BelroNia.Configs;
using BelroNia.Servers;
using BelroNia.Servers.BelroNiaHub;
using BelroNia.Servers.LegacyAlphabetV1;

namespace BelroNia.FishSyncServer;

public class BelroNiaHubSyncServer(FishSyncServerApi fishServer, 
    IHttpClientFactory httpClientFactory,  
    IConfigCollection<BelroNiaHubConfig> configs,
    BelroNiaHubServerApi hubApi, 
    LegacyBelroNiaServerApi legacyApi
): IFishSyncServer
{
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
    private readonly IConfigCollection<BelroNiaHubConfig> _configs = configs;
    private readonly FishSyncServerApi _fishServer = fishServer;
    private readonly BelroNiaHubServerApi _hubApi = hubApi;
    private readonly LegacyBelroNiaServerApi _legacyApi = legacyApi;
    
    public async ValueTask<FishSyncerData?> GetSyncerData(string id)
    {
        var config = _configs.GetFirstMatchedConfig(id);

        // No matching hub config yields null, which lets FishSyncServerService move on to the next
        // provider.
        if (config == null)
        {
            return null;
        }

        var res = await _hubApi.GetServer(config.BaseUrl, id);
        return await convert(res);
    }
    
    private async ValueTask<FishSyncerData?> convert(BelroNiaHubResponse res)
    {
        // A "legacy" server is read at its URL as given. An empty URL skips every branch except
        // "none" and ends in the throw at the bottom.
        if (res.UpdateServerType == "legacy" && !string.IsNullOrEmpty(res.UpdateServerUrl))
        {
            var metadata = await _legacyApi.GetMetadata(res.UpdateServerUrl);
            return LegacyAlphabetSyncServer.Convert(
                _httpClientFactory.CreatePollyClient(),
                metadata);
        }

        if (res.UpdateServerType == "hub" && !string.IsNullOrEmpty(res.UpdateServerUrl))
        {
            // A "hub" server stores one file per id: for example, URL "base" with id "abc" reads
            // "base/abc.json".
            var metadata = await _legacyApi.GetMetadata($"{res.UpdateServerUrl}/{res.Id}.json");
            return LegacyAlphabetSyncServer.Convert(
                _httpClientFactory.CreatePollyClient(),
                metadata);
        }

        if (res.UpdateServerType == "fish" && !string.IsNullOrEmpty(res.UpdateServerUrl))
        {
            // The bucket id prefers UpdateServerId and falls back to the hub's Id; the exception
            // covers the case where both are empty.
            var bucketId = string.IsNullOrEmpty(res.UpdateServerId) ? res.Id : res.UpdateServerId;
            
            if (string.IsNullOrEmpty(bucketId))
            {
                throw new InvalidOperationException("Cannot determine bucket id: Id and UpdateServerId were null.");
            }
            
            var fish = await _fishServer.GetBucketFiles(res.UpdateServerUrl, bucketId);
            var syncFiles = _fishServer.ConvertToSyncFiles(fish);

            var result = new FishSyncerData()
            {
                AlwaysUpdates = res.AlwaysUpdates,
                Excludes = res.Excludes,
                SyncFiles = syncFiles,
                Version = fish.LastUpdated.ToString()
            };
            
            return result;
        }

        if (res.UpdateServerType == "none")
        {
            // "none" needs no URL and returns data with an empty file list.
            return new FishSyncerData()
            {
                SyncFiles = []
            };
        }

        throw new InvalidOperationException($"Unsupported UpdateServerType: {res.UpdateServerType}");
    }
}
