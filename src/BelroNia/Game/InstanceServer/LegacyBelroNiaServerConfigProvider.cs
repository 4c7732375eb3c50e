/*
 * Supplies instance metadata from version-1 launcher servers. The first config matching the id
 * gives the endpoint, the fetched metadata is mapped to GameInstanceMetadata, and the config
 * decides SRV resolving.
 */
using BelroNia.Configs;
using BelroNia.Servers.LegacyAlphabetV1;

namespace BelroNia.Game.InstanceServer;

public class LegacyBelroNiaServerConfigProvider(IConfigCollection<LegacyBelroNiaServerConfig> configs,
    LegacyBelroNiaServerApi legacy) : IInstanceMetadataProvider
{
    private readonly IConfigCollection<LegacyBelroNiaServerConfig> _configs = configs;
    private readonly LegacyBelroNiaServerApi _legacyApi = legacy;

    public IEnumerable<string> GetInstanceIds()
    {
        return _configs.GetConfigs();
    }

    public async ValueTask<GameInstanceMetadata?> GetMetadata(string instanceId)
    {
        var config = _configs.GetFirstMatchedConfig(instanceId);
        var endpoint = config?.Endpoint;
        
        // Either a missing config or an empty endpoint returns null, so the next provider is
        // tried.
        if (config == null || string.IsNullOrEmpty(endpoint))
        {
            return null;
        }
        
        var metadata = await _legacyApi.GetMetadata(endpoint);
        var result = convert(instanceId, metadata);
        // The config value always replaces the false placeholder that convert sets.
        result.EnableSRVResolving = config.EnableSRVResolving;
        
        return result;
    }
    
    private GameInstanceMetadata convert(string id, LauncherMetadata metadata)
    {
        return new ()
        {
            Id = id,
            StartVersion = metadata.Launcher?.StartVersion,
            QuickMultiplayerServer = metadata.Launcher?.GameServerIp,
            LastUpdatedAt = metadata.LastInfoUpdate,
            EnableSRVResolving = false
        };
    }
}
