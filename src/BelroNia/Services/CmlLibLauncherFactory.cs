/*
 * Builds CmlLib launchers rooted in each instance's game directory, all using the retrying
 * HttpClient. It can also replace a version's logging setup with the first MinecraftLoggerConfig
 * matching the instance id.
 */
using BelroNia.Configs;
using CmlLib.Core;
using CmlLib.Core.Version;

namespace BelroNia.Services;

public class CmlLibLauncherFactory
{
    private readonly ILauncherPath _launcherPath;
    private readonly IConfigCollection<MinecraftLoggerConfig> _loggerConfigs;
    private readonly IHttpClientFactory _httpClientFactory;

    public CmlLibLauncherFactory(ILauncherPath launcherPath,
        IConfigCollection<MinecraftLoggerConfig> loggerConfigs,
        IHttpClientFactory httpClientFactory)
    {
        _launcherPath = launcherPath;
        _loggerConfigs = loggerConfigs;
        _httpClientFactory = httpClientFactory;
    }

    public MinecraftLauncher GetLauncher(string instanceId)
    {
        // The root is the instance's game directory, <base>/instances/<id>, so each instance keeps
        // separate game files.
        var path = new MinecraftPath(_launcherPath.GetGameDirectory(instanceId));
        return new MinecraftLauncher(path, _httpClientFactory.CreatePollyClient());
    }

    // the game uses the log config that MinecraftLoggerPatcher writes
    public MinecraftVersion OverrideLogger(string instanceId, MinecraftVersion version)
    {
        // The instance id is passed as the match pattern. When nothing matches, the version keeps
        // its own logging setup.
        var config = _loggerConfigs.GetFirstMatchedConfig(instanceId);
        if (config != null)
            version.Logging = config.Logger;

        // The passed version object is changed in place and returned.
        return version;
    }
}
