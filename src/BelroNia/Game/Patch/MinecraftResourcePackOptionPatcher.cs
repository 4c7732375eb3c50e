/*
 * Keeps the resourcePacks entry of an instance's options.txt in line with the packs the sync
 * server delivers. It collects the server pack names and removes them from the locally listed
 * packs. It appends them again after the local ones only when UseResourcePacks is on, then writes
 * options.txt back. ForcePatch does the same, and CheckNewVersion always answers false.
 */
using BelroNia.FishSyncServer;
using BelroNia.Internals;
using BelroNia.MinecraftOptions;
using BelroNia.Services;
using BelroNia.UserSettings;
using FishSyncClient.Progress;

namespace BelroNia.Game.Patch;

[GamePatcher("MinecraftResourcePackOptionPatcher")]
public class MinecraftResourcePackOptionPatcher : IGamePatcher
{
    private const string ResourcePackOptionKey = "resourcePacks";
    private readonly FishSyncServerService _syncServer;
    private readonly ILauncherPath _launcherPath;
    private readonly IUserSettingService _userSettingService;

    public MinecraftResourcePackOptionPatcher(
        IUserSettingService userSettingService,
        FishSyncServerService syncServer,
        ILauncherPath launcherPath)
    {
        _userSettingService = userSettingService;
        _syncServer = syncServer;
        _launcherPath = launcherPath;
    }

    public ValueTask<bool> CheckNewVersion(string instanceId)
    {
        return new ValueTask<bool>(false);
    }

    public ValueTask ForcePatch(string instanceId, IProgress<PatchEventArgs>? messageEvent, IProgress<ByteProgress>? progressEvent, CancellationToken cancellationToken)
    {
        return Patch(instanceId, messageEvent, progressEvent, cancellationToken);
    }

    public async ValueTask Patch(string instanceId, IProgress<PatchEventArgs>? messageEvent, IProgress<ByteProgress>? progressEvent, CancellationToken cancellationToken)
    {
        // get serverPacks from sync server
        var syncerData = await _syncServer.GetSyncerData(instanceId);
        if (syncerData == null)
            throw new KeyNotFoundException(instanceId);

        // Server packs are files directly inside resourcepacks whose name starts with "+", sorted
        // by name. For example, "resourcepacks/+base.zip" is kept, while "resourcepacks/mine.zip"
        // and "resourcepacks/sub/+x.zip" are dropped. Indexing components[0] first is valid
        // because Split always returns at least one element.
        var serverPacks = syncerData.SyncFiles
            .Select(file => file.Path.SubPath.Split('/'))
            .Where(components => components[0] == "resourcepacks")
            .Where(components => components.Length == 2)
            .Select(components => components[1])
            .Where(name => name.StartsWith("+"))
            .Select(name => name)
            .OrderBy(name => name)
            .ToList();

        var optionsFilePath = Path.Combine(_launcherPath.GetGameDirectory(instanceId), "options.txt");

        // read options.txt from game directory
        var options = await readOptionsFile(optionsFilePath);

        // read resource packs from minecraft options
        IOUtil.CreateParentDirectory(optionsFilePath);
        var localResourcePacks = getResourcePacks(options).ToList();

        // remove server resource packs from localResourcePacks
        foreach (var serverPack in serverPacks)
        {
            // Removing before re-adding keeps each server pack in the list once and places it
            // after the local packs. List.Remove drops only the first occurrence of a name.
            localResourcePacks.Remove(serverPack);
        }

        // concat serverPacks with localResourcePacks
        IEnumerable<string> resourcePacks;
        // With the setting on, local ["a","+base.zip","b"] and server ["+base.zip"] become
        // ["a","b","+base.zip"]. With it off, the result is ["a","b"], which takes the server
        // packs out of the options.
        if (_userSettingService.Value.UseResourcePacks)
        {
            resourcePacks = localResourcePacks.Concat(serverPacks);
        }
        else
        {
            resourcePacks = localResourcePacks;
        }

        // write resourcepacks to options.txt
        options.AddOrUpdate(ResourcePackOptionKey, MinecraftOptionFormatter.FormatStringArray(resourcePacks));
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

    private IEnumerable<string> getResourcePacks(MinecraftOptionCollection options)
    {
        try
        {
            var value = options.FindValueByKey(ResourcePackOptionKey);
            // A missing or empty value means no local packs. A value the formatter cannot parse
            // (FormatException) is also treated as empty, so the rewritten entry holds only server
            // packs or nothing.
            return string.IsNullOrEmpty(value) ?
                new List<string>() :
                MinecraftOptionFormatter.ParseStringArray(value).ToList();
        }
        catch (FormatException)
        {
            return [];
        }
    }
    
    private async Task writeOptionsFile(string path, MinecraftOptionCollection collection)
    {
        await using var stream = File.Create(path);
        await MinecraftOptionsFile.Write(stream, collection);
    }
}
