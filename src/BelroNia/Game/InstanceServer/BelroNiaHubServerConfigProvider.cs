/*
 * Provides instance metadata by asking a BelroNia hub server. The ids are the BelroNiaHubConfig
 * entries. For a matching config, the hub API is called with that config's BaseUrl and the
 * instance id, and the response is copied into GameInstanceMetadata.
 */
using BelroNia.Configs;
using BelroNia.Servers.BelroNiaHub;

namespace BelroNia.Game.InstanceServer;
public class BelroNiaHubServerConfigProvider : IInstanceMetadataProvider
{
    private readonly IConfigCollection<BelroNiaHubConfig> _configs;
    private readonly BelroNiaHubServerApi _hubApi;

    public BelroNiaHubServerConfigProvider(
        IConfigCollection<BelroNiaHubConfig> configs,
        BelroNiaHubServerApi hubApi)
    {
        _configs = configs;
        _hubApi = hubApi;
    }

    public IEnumerable<string> GetInstanceIds()
    {
        return _configs.GetConfigs();
    }

    public async ValueTask<GameInstanceMetadata?> GetMetadata(string instanceId)
    {
        var config = _configs.GetFirstMatchedConfig(instanceId);
        // No network call is made for an unknown id. The null result lets other metadata providers
        // answer instead.
        if (config == null)
            return null;

        var res = await _hubApi.GetServer(config.BaseUrl, instanceId);
        return convert(res);
    }

    /// <summary>
    /// Copies five response fields. Id stays null here, unlike InstanceMetadataConfigProvider,
    /// which sets it.
    /// </summary>
    private GameInstanceMetadata? convert(BelroNiaHubResponse res)
    {
        return new GameInstanceMetadata
        {
            StartVersion = res.StartVersion,
            EnableSRVResolving = res.EnableSRVResolving,
            LastUpdatedAt = res.LastUpdatedAt,
            Notice = res.Notice,
            QuickMultiplayerServer = res.QuickMultiplayerServer
        };
    }
}
