/*
 * Writes a servers.dat with a single multiplayer entry for an instance whose metadata names a
 * quick multiplayer server, but only when the user setting PatchServerDat is on. The entry is an
 * NBT document with a "servers" list holding one compound: the server address, the instance id as
 * display name, and acceptTextures set to true.
 */
using BelroNia.Game.InstanceServer;
using BelroNia.Internals;
using BelroNia.Services;
using BelroNia.UserSettings;
using Cyotek.Data.Nbt;
using FishSyncClient.Progress;

namespace BelroNia.Game.Patch;

[GamePatcher("MinecraftServersDatPatcher")]
public class MinecraftServersDatPatcher : IGamePatcher
{
    private readonly IUserSettingService _userSettingService;
    private readonly InstanceMetadataService _instanceMetadataService;
    private readonly ILauncherPath _launcherPath;

    public MinecraftServersDatPatcher(
        ILauncherPath launcherPath,
        InstanceMetadataService instanceMetadataService,
        IUserSettingService userSettingService)
    {
        _launcherPath = launcherPath;
        _instanceMetadataService = instanceMetadataService;
        _userSettingService = userSettingService;
    }

    public ValueTask<bool> CheckNewVersion(string instanceId)
    {
        // CheckNewVersion reports false, but Patch still rewrites the file on every call when the
        // conditions hold.
        return ValueTask.FromResult(false);
    }

    public ValueTask ForcePatch(string instanceId, IProgress<PatchEventArgs>? messageEvent,
        IProgress<ByteProgress>? progressEvent, CancellationToken cancellationToken)
    {
        return Patch(instanceId, messageEvent, progressEvent, cancellationToken);
    }

    public async ValueTask Patch(string instanceId, IProgress<PatchEventArgs>? messageEvent,
        IProgress<ByteProgress>? progressEvent, CancellationToken cancellationToken)
    {
        var metadata = await _instanceMetadataService.GetMetadata(instanceId);
        if (metadata == null)
            throw new KeyNotFoundException(instanceId);

        // With no server address, or with the setting off, any existing servers.dat is left
        // untouched.
        if (string.IsNullOrEmpty(metadata.QuickMultiplayerServer))
            return;

        if (!_userSettingService.Value.PatchServerDat)
            return;

        var doc = new NbtDocument();

        var list = new TagList("servers");
        var comp = new TagCompound();
        comp.Value.Add("ip", metadata.QuickMultiplayerServer);
        comp.Value.Add("name", instanceId);
        comp.Value.Add("acceptTextures", true);
        list.Value.Add(comp);

        doc.DocumentRoot.Value.Add(list);

        var path = Path.Combine(_launcherPath.GetGameDirectory(instanceId), "servers.dat");
        IOUtil.CreateParentDirectory(path);
        // File.Create overwrites an existing servers.dat, so entries the player added are replaced
        // by this one entry on each run.
        using var st = File.Create(path);
        doc.Save(st);
    }
}
