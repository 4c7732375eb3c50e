/*
 * Places the logging configuration file for an instance, copying it from an embedded resource when
 * the file on disk is missing or its SHA-1 differs from the configured checksum. CheckNewVersion
 * always returns true and ForcePatch just runs Patch, so the checksum test alone decides whether
 * anything is written.
 */
using BelroNia.Configs;
using BelroNia.Game.InstanceServer;
using BelroNia.Internals;
using BelroNia.Services;
using CmlLib.Core;
using FishSyncClient;
using FishSyncClient.Progress;
using ByteProgress = FishSyncClient.Progress.ByteProgress;

namespace BelroNia.Game.Patch;

public class MinecraftLoggerPatcher : IGamePatcher
{
    private readonly IConfigCollection<MinecraftLoggerConfig> _configs;
    private readonly CmlLibLauncherFactory _launcher;
    private readonly EmbeddedResourceService _embeddedResourceService;

    public MinecraftLoggerPatcher(
        CmlLibLauncherFactory launcher,
        IConfigCollection<MinecraftLoggerConfig> configs,
        EmbeddedResourceService embeddedResourceService)
    {
        _launcher = launcher;
        _configs = configs;
        _embeddedResourceService = embeddedResourceService;
    }

    public ValueTask<bool> CheckNewVersion(string instanceId)
    {
        return new ValueTask<bool>(true);
    }

    public ValueTask ForcePatch(string instanceId, IProgress<PatchEventArgs>? messageEvent,
        IProgress<ByteProgress>? progressEvent, CancellationToken cancellationToken)
    {
        return Patch(instanceId, messageEvent, progressEvent, cancellationToken);
    }

    public async ValueTask Patch(string instanceId, IProgress<PatchEventArgs>? messageEvent,
        IProgress<ByteProgress>? progressEvent, CancellationToken cancellationToken)
    {
        var config = _configs.GetFirstMatchedConfig(instanceId);
        if (config == null)
            throw new KeyNotFoundException(instanceId);

        var minecraftPath = _launcher.GetLauncher(instanceId).MinecraftPath;
        // The logger id names the file under the Minecraft path. A missing or empty id throws
        // instead of writing to an unknown location.
        var loggerId = config.Logger.LogFile?.Id;
        if (string.IsNullOrEmpty(loggerId))
            throw new InvalidOperationException("loggerId was empty");

        var entryPath = minecraftPath.GetLogConfigFilePath(loggerId);
        if (needUpdate(entryPath, config.File.Size, config.File.Sha1Checksum))
        {
            using var resource = _embeddedResourceService.GetResource(config.File.Key);
            if (resource == null)
                throw new FileNotFoundException($"Cannot find {config.File.Key} from embedded resources", config.File.Key);

            IOUtil.CreateParentDirectory(entryPath);

            // File.Create truncates any existing file, so the old, mismatched config is fully
            // replaced by the resource bytes.
            using var file = File.Create(entryPath);
            await resource.CopyToAsync(file);
        }
    }

    private bool needUpdate(string path, long size, string sha1)
    {
        // A missing file needs writing. Otherwise the whole file is hashed, and the result is
        // compared as an exact string with the configured SHA-1.
        if (!File.Exists(path))
            return true;

        using var stream = File.OpenRead(path);
        if (ChecksumAlgorithms.ComputeSHA1(stream) != sha1)
            return true;

        return false;
    }
}
