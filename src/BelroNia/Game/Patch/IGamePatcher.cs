/*
 * Updates an instance's game files. CheckNewVersion reports whether an update exists. Patch and
 * ForcePatch take the same optional message and byte-progress reporters plus a cancellation token.
 */
using FishSyncClient.Progress;

namespace BelroNia.Game.Patch;

public interface IGamePatcher
{
    ValueTask<bool> CheckNewVersion(string instanceId);

    ValueTask Patch(string instanceId, IProgress<PatchEventArgs>? messageEvent,
        IProgress<ByteProgress>? progressEvent, CancellationToken cancellationToken);

    ValueTask ForcePatch(string instanceId, IProgress<PatchEventArgs>? messageEvent,
        IProgress<ByteProgress>? progressEvent, CancellationToken cancellationToken);
}
