/*
 * Looks an id up in the fish sync config collection and reads the matching bucket's file list from
 * the configured host.
 */
using BelroNia.Configs;
using BelroNia.Servers;

namespace BelroNia.FishSyncServer;

public class FishSyncApiServer(IHttpClientFactory httpClientFactory, 
    IConfigCollection<FishSyncServerConfig> configs,
    FishSyncServerApi fishApi) : IFishSyncServer
{
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
    private readonly IConfigCollection<FishSyncServerConfig> _configs = configs;
    private readonly FishSyncServerApi _fishApi = fishApi;

    public async ValueTask<FishSyncerData?> GetSyncerData(string id)
    {
        var config = _configs.GetConfig(id);
        if (config == null)
        {
            return null;
        }

        var bucketId = config.BucketId;
        // An empty BucketId means the bucket is named after the instance id.
        if (string.IsNullOrEmpty(bucketId))
        {
            bucketId = id;
        }
        
        var fish = await _fishApi.GetBucketFiles(config.Host, bucketId);
        var syncFiles = _fishApi.ConvertToSyncFiles(fish);

        return new FishSyncerData()
        {
            AlwaysUpdates = [],
            Excludes = [],
            Version = fish.LastUpdated.ToString("o"),
            SyncFiles = syncFiles
        };
    }
}
