/*
 * Applies configured key/value settings to an instance's options.txt. It reads the existing file,
 * or starts from an empty collection when the file is absent, sets each configured option with
 * AddOrUpdate, and writes the whole collection back.
 */
using BelroNia.Configs;
using BelroNia.Internals;
using BelroNia.MinecraftOptions;
using BelroNia.Services;
using FishSyncClient.Progress;

namespace BelroNia.Game.Patch;

public class MinecraftOptionPatcher : IGamePatcher
{
    private readonly ILauncherPath _launcherPath;
    private readonly IConfigCollection<MinecraftOptionConfig> _configs;

    public MinecraftOptionPatcher(
        ILauncherPath launcherPath,
        IConfigCollection<MinecraftOptionConfig> configs)
    {
        _launcherPath = launcherPath;
        _configs = configs;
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
        // Throws KeyNotFoundException when no config matches the instance, so nothing is written
        // without one.
        var config = _configs.GetFirstMatchedConfig(instanceId);
        if (config == null)
            throw new KeyNotFoundException(instanceId);

        var optionsFilePath = Path.Combine(_launcherPath.GetGameDirectory(instanceId), "options.txt");

        // read options.txt from game directory
        var options = await readOptionsFile(optionsFilePath);

        // update options
        IOUtil.CreateParentDirectory(optionsFilePath);
        // Config values overwrite whatever the player set for the same key on every run, since
        // CheckNewVersion always reports true and ForcePatch is the same as Patch.
        foreach (var item in config.Options)
        {
            options.AddOrUpdate(item.Key, item.Value);
        }

        // write options to options.txt
        await writeOptionsFile(optionsFilePath, options);
    }

    private async Task<MinecraftOptionCollection> readOptionsFile(string path)
    {
        if (File.Exists(path))
        {
            using var stream = File.OpenRead(path);
            return await MinecraftOptionsFile.Read(stream);
        }
        else
        {
            return new MinecraftOptionCollection();
        }
    }

    private async Task writeOptionsFile(string path, MinecraftOptionCollection collection)
    {
        // File.Create truncates the existing options.txt, so the file is rewritten entirely from
        // the collection.
        await using var stream = File.Create(path);
        await MinecraftOptionsFile.Write(stream, collection);
    }
}
