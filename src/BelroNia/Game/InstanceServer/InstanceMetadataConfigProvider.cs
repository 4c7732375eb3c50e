/*
 * Serves instance metadata straight from InstanceMetadataConfig entries, without contacting any
 * server. The listed ids are the config collection, and GetMetadata copies the matched config's
 * fields into a new GameInstanceMetadata.
 */
using BelroNia.Configs;

namespace BelroNia.Game.InstanceServer;
public class InstanceMetadataConfigProvider : IInstanceMetadataProvider
{
    private readonly IConfigCollection<InstanceMetadataConfig> _configs;

    public InstanceMetadataConfigProvider(IConfigCollection<InstanceMetadataConfig> configs)
    {
        _configs = configs;
    }

    public ValueTask<GameInstanceMetadata?> GetMetadata(string instanceId)
    {
        var config = _configs.GetFirstMatchedConfig(instanceId);
        GameInstanceMetadata? metadata = null;
        if (config != null)
        {
            metadata = new GameInstanceMetadata
            {
                Id = instanceId,
                StartVersion = config.StartVersion,
                EnableSRVResolving = config.EnableSRVResolving,
                LastUpdatedAt = config.LastUpdatedAt,
                Notice = config.Notice,
                QuickMultiplayerServer = config.QuickMultiplayerServer
            };
        }
        
        // Returns null for an unknown id. The result is already complete, with nothing awaited.
        return new(metadata);
    }

    public IEnumerable<string> GetInstanceIds()
    {
        return _configs.GetConfigs();
    }
}
