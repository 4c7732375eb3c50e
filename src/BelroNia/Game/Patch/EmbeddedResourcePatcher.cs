/*
 * Writes files bundled as embedded resources into an instance's game directory, driven by the
 * first config entry that matches the instance id. Patch walks the configured items in order and
 * reports item counts. For each item, patchItem builds the destination path and copies the
 * resource only when needUpdate finds the file missing or its SHA-1 different from the configured
 * checksum. CheckNewVersion always answers true, so callers see an update on every check.
 */
using BelroNia.Configs;
using BelroNia.Internals;
using BelroNia.Services;
using FishSyncClient;
using FishSyncClient.LocalStorages;
using FishSyncClient.Progress;

namespace BelroNia.Game.Patch;

public class EmbeddedResourcePatcher : IGamePatcher
{
    private readonly IConfigCollection<EmbeddedResourceConfig> _configs;
    private readonly EmbeddedResourceService _embeddedResourceService;
    private readonly ILauncherPath _launcherPath;


    public EmbeddedResourcePatcher(IConfigCollection<EmbeddedResourceConfig> configs,
        EmbeddedResourceService embeddedResourceService, ILauncherPath launcherPath)
    {
        _configs = configs;
        _embeddedResourceService = embeddedResourceService;
        _launcherPath = launcherPath;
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
        var instanceConfig = _configs.GetFirstMatchedConfig(instanceId);
        if (instanceConfig == null)
            throw new KeyNotFoundException(instanceId);

        // Items is counted here and then enumerated again by the loop below.
        var totalItems = instanceConfig.Items.Count();
        var progressed = 0;
        foreach (var item in instanceConfig.Items)
        {
            // Reported before each item, so three items give 0, 1 and 2 of 3, and the report after
            // the loop adds 3 of 3.
            messageEvent?.Report(new PatchEventArgs("패치 진행 중", totalItems, progressed));

            await patchItem(instanceId, item);
            progressed++;
        }
        
        messageEvent?.Report(new PatchEventArgs("패치 진행 중", totalItems, totalItems));

    }

    private async ValueTask patchItem(string instanceId, EmbeddedResourceItemConfig item)
    {
        // item.Path is taken relative to the instance's game directory.
        var destFilePath = Path.Combine(_launcherPath.GetGameDirectory(instanceId), item.Path);

        if (needUpdate(destFilePath, item.Size, item.Sha1Checksum))
        {
            // A missing key makes the whole patch fail with FileNotFoundException, and later items
            // are not processed.
            using var resource = _embeddedResourceService.GetResource(item.Key);

            if (resource == null)
                throw new FileNotFoundException($"Cannot find {item.Key} from embedded resources", item.Key);
            
            IOUtil.CreateParentDirectory(destFilePath);
            // File.Create truncates an existing file, so a stale copy is replaced whole.
            using var file = File.Create(destFilePath);
            await resource.CopyToAsync(file);
        }
    }


    /// <summary>
    /// Returns true when the file is absent or its computed SHA-1 string does not equal the
    /// configured one.
    /// </summary>
    private bool needUpdate(string path, long size, string sha1)
    {
        if (!File.Exists(path))
            return true;

        using (var file = File.OpenRead(path))
        {
            if (file.ComputeSHA1() != sha1)
                return true;
        }

        return false;
    }
}
