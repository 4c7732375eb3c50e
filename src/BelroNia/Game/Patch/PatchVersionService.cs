/*
 * Stores the last applied sync version of each instance in a text file named "<id>_version.txt" in
 * the launcher data directory, creating that directory whenever a path is built. Each method opens
 * a fresh VersionManager on that file, so calls share no in-memory state. For example, id "main"
 * uses main_version.txt.
 */
using BelroNia.Services;
using FishSyncClient.Versions;
using Microsoft.Extensions.Logging;

namespace BelroNia.Game.Patch;

public class PatchVersionService
{
    private readonly ILogger<PatchVersionService> _logger;
    private readonly ILauncherPath _launcherPath;

    public PatchVersionService(ILogger<PatchVersionService> logger, ILauncherPath launcherPath)
    {
        _logger = logger;
        _launcherPath = launcherPath;
    }
    
    private string getVersionFilePath(string id)
    {
        var dir = _launcherPath.GetDataDirectory();
        Directory.CreateDirectory(dir);
        return Path.Combine(dir, $"{id}_version.txt");
    }

    public async Task<bool> CheckNewVersion(string id, string sourceVersion)
    {
        var versionManager = new VersionManager(getVersionFilePath(id));
        return await versionManager.CheckNewVersion(sourceVersion);
    }

    public async Task<string> GetCurrentVersion(string id)
    {
        var versionManager = new VersionManager(getVersionFilePath(id));
        return await versionManager.GetCurrentVersion();
    }
    
    /// <summary>
    /// FishSyncPatcher calls this only after a sync has finished without throwing, so the file
    /// reflects what was actually applied.
    /// </summary>
    public async Task UpdateVersion(string id, string newVersion)
    {
        var versionManager = new VersionManager(getVersionFilePath(id));
        await versionManager.UpdateVersion(newVersion);
        _logger.LogInformation("Update version of {Id} to {NewVersion}", id, newVersion);
    }
}
