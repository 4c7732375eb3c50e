/*
 * Contract for checking and applying launcher updates; UpdateCheckResult says whether one is
 * needed and names the latest version.
 */
using FishSyncClient.Progress;

namespace BelroNia.Updater;

public record UpdateCheckResult(bool NeedUpdate, string? LatestVersion);

public interface ILauncherUpdater
{
    Task<UpdateCheckResult> CheckUpdate(string currentVersion);
    Task UpdateToLatestVersion(IProgress<ByteProgress> progress, CancellationToken cancellationToken);
}
