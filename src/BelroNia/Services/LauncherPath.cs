/*
 * Resolves launcher directories under one base path that is read from settings once, at
 * construction.
 */
using BelroNia.Configs;
using Microsoft.Extensions.Options;

namespace BelroNia.Services;

public class LauncherPath : ILauncherPath
{
    private readonly string _basePath;

    public LauncherPath(IOptions<LauncherPathConfig> options)
    {
        // For example, "%APPDATA%\launcher" is expanded and made absolute here. A relative base is
        // resolved against the current directory at this moment.
        _basePath = Path.GetFullPath(Environment.ExpandEnvironmentVariables(options.Value.BasePath));
    }

    /// <summary>
    /// Gives &lt;base&gt;\instances\&lt;id&gt;; the id is combined without validation.
    /// </summary>
    public string GetGameDirectory(string instanceId) => Path.Combine(_basePath, "instances", instanceId);

    public string GetDataDirectory() => Path.Combine(_basePath, "data");
}
