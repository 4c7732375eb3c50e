/*
 * Supplies instance metadata from version-2 servers, fetched by endpoint and instance id, then
 * lets the local config override selected fields.
 */
using BelroNia.Configs;
using BelroNia.Servers.LegacyAlphabetV2;

namespace BelroNia.Game.InstanceServer;

public class LegacyBelroNiaServerV2ConfigProvider(IConfigCollection<LegacyBelroNiaServerV2Config> configs,
    LegacyBelroNiaServerApiV2 legacy) : IInstanceMetadataProvider
{
    private readonly IConfigCollection<LegacyBelroNiaServerV2Config> _configs = configs;
    private readonly LegacyBelroNiaServerApiV2 _legacyApi = legacy;

    public IEnumerable<string> GetInstanceIds()
    {
        return _configs.GetConfigs();
    }

    public async ValueTask<GameInstanceMetadata?> GetMetadata(string instanceId)
    {
        var config = _configs.GetFirstMatchedConfig(instanceId);
        
        if (config == null || string.IsNullOrEmpty(config.Endpoint))
        {
            return null;
        }
        
        var metadata = await _legacyApi.GetMetadata(config.Endpoint, instanceId);
        var result = convert(instanceId, metadata);

        // if legacy server doesn't support srv config then use config value.
        if (config.EnableSRVResolving)
        {
            // Only a true config value is applied, so a false config leaves the server's setting
            // in place rather than turning SRV off.
            result.EnableSRVResolving = config.EnableSRVResolving;
        }

        // Non-empty config values for the server address and start version win over what the
        // server sent.
        if (!string.IsNullOrEmpty(config.GameServerIp))
        {
            result.QuickMultiplayerServer = config.GameServerIp;
        }
        
        if (!string.IsNullOrEmpty(config.StartVersion))
        {
            result.StartVersion = config.StartVersion;
        }
        
        return result;
    }
    
    private GameInstanceMetadata convert(string id, LauncherMetadataV2 metadata)
    {
        return new ()
        {
            Id = id,
            StartVersion = metadata.Launcher?.StartVersion,
            QuickMultiplayerServer = metadata.Launcher?.GameServerIp,
            LastUpdatedAt = metadata.Files?.LastUpdate ?? DateTimeOffset.Now,
            EnableSRVResolving = metadata.Launcher?.EnableSRVResolving ?? false
        };
    }
}
