/*
 * Serves game instances from the InstanceConfig collection, with no other source. The listed ids
 * come straight from the collection, and a lookup turns the matched config into a GameInstance.
 */
using BelroNia.Configs;

namespace BelroNia.Game.Instance;
public class GameInstanceConfigProvider : IGameInstanceProvider
{
    private readonly IConfigCollection<InstanceConfig> _configs;

    public GameInstanceConfigProvider(IConfigCollection<InstanceConfig> configs)
    {
        _configs = configs;
    }

    public ValueTask<IEnumerable<string>> GetInstances()
    {
        var configs = _configs.GetConfigs();
        return new(configs);
    }

    public ValueTask<GameInstance?> GetInstance(string id)
    {
        var config = _configs.GetFirstMatchedConfig(id);
        GameInstance? metadata = null;
        if (config != null)
        {
            // The display name falls back to config.Id when DisplayName is null. The instance
            // keeps the requested id, not the config's.
            metadata = new GameInstance(id, config.DisplayName ?? config.Id, config.PatcherType, config.LauncherType);
        }
        
        // Returns null when nothing matches, so GameInstanceService goes on to the next provider.
        return new(metadata);
    }
}
