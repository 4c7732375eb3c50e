/*
 * Prepares a game instance by having the CmlLib launcher install the version named in the
 * instance's metadata, and turns the library's progress events into this app's PatchEventArgs and
 * ByteProgress reports. Patch looks up the instance's launcher and metadata, resolves the start
 * version, passes it through the factory's logger override and then awaits the install. ForcePatch
 * runs the same path, and CheckNewVersion always answers false.
 */
using BelroNia.Game.InstanceServer;
using BelroNia.Services;
using CmlLib.Core.Auth;
using CmlLib.Core.Installers;
using CmlLib.Core.Version;
using FishSyncClient.Progress;

namespace BelroNia.Game.Patch;

[GamePatcher("CmlLibMinecraftPatcher")]
public class CmlLibMinecraftPatcher : IGamePatcher
{
    private readonly InstanceMetadataService _instanceServerService;
    private readonly CmlLibLauncherFactory _launcherService;

    public CmlLibMinecraftPatcher(CmlLibLauncherFactory launcherService, InstanceMetadataService instanceServerService)
    {
        _launcherService = launcherService;
        _instanceServerService = instanceServerService;
    }

    /// <summary>
    /// Always false; no remote version is compared here.
    /// </summary>
    public ValueTask<bool> CheckNewVersion(string instanceId)
    {
        return new ValueTask<bool>(false);
    }

    public ValueTask ForcePatch(string instanceId, IProgress<PatchEventArgs>? messageEvent,
        IProgress<ByteProgress>? progressEvent, CancellationToken cancellationToken)
    {
        return Patch(instanceId, messageEvent, progressEvent, cancellationToken);
    }

    public async ValueTask Patch(string instanceId, IProgress<PatchEventArgs>? messageEvent,
        IProgress<ByteProgress>? progressEvent,
        CancellationToken cancellationToken)
    {
        var launcher = _launcherService.GetLauncher(instanceId);
        var instanceServer = await _instanceServerService.GetMetadata(instanceId);
        // Missing metadata ends the patch before any progress is reported.
        if (instanceServer == null) throw new KeyNotFoundException(instanceId);

        var versionId = instanceServer.StartVersion;
        // A null or empty start version throws, with that same empty value as the exception
        // message.
        if (string.IsNullOrEmpty(versionId))
            throw new InvalidOperationException(versionId);

        var ver = _launcherService.OverrideLogger(instanceId, await launcher.GetVersionAsync(versionId));

        messageEvent?.Report(new PatchEventArgs("게임 실행 준비 중", 0, 0));
        // Starts byte progress at 0 of a nominal total of 1 before the installer sends real
        // totals.
        progressEvent?.Report(new ByteProgress(1, 0));

        await launcher.InstallAsync(
            ver,
            new SyncProgress<InstallerProgressChangedEventArgs>(e =>
            {
                // Each installer task update becomes a message carrying the task total and tasks
                // done, for example 12 of 40.
                messageEvent?.Report(new PatchEventArgs("게임 실행 준비 중", e.TotalTasks, e.ProgressedTasks));
            }),
            new SyncProgress<CmlLib.Core.ByteProgress>(e =>
            {
                progressEvent?.Report(new ByteProgress(e.TotalBytes, e.ProgressedBytes));
            }),
            cancellationToken);
    }
}
