/*
 * Synchronises an instance's game directory with the file list its sync server publishes, then
 * records the server's version. Patch and ForcePatch read the server version, decide whether a
 * full comparison is needed, run the private patch routine, and store the version through
 * PatchVersionService. CheckNewVersion does only the version comparison.
 */
using System.IO.Compression;
using BelroNia.Configs;
using BelroNia.FishSyncServer;
using BelroNia.Game.InstanceServer;
using BelroNia.Internals;
using BelroNia.Services;
using BelroNia.UserSettings;
using CmlLib.Core.Installers;
using DotNet.Globbing;
using FishSyncClient;
using FishSyncClient.FileComparers;
using FishSyncClient.Progress;
using FishSyncClient.Syncer;
using FishSyncClient.Versions;
using Microsoft.Extensions.Logging;

namespace BelroNia.Game.Patch;

[GamePatcher("FishSyncPatcher")]
public class FishSyncPatcher : IGamePatcher
{
    private readonly ILogger<FishSyncPatcher> _logger;
    private readonly ILauncherPath _launcherPath;
    private readonly FishSyncServerService _syncServer;
    private readonly PatchVersionService _patchVersion;

    public FishSyncPatcher(
        ILogger<FishSyncPatcher> logger, 
        ILauncherPath launcherPath,
        FishSyncServerService fishSyncServerService,
        PatchVersionService patchVersionService)
    {
        _logger = logger;
        _launcherPath = launcherPath;
        _syncServer = fishSyncServerService;
        _patchVersion = patchVersionService;
    }

    /// <summary>
    /// Throws KeyNotFoundException when the sync server has no data for the instance, so every
    /// public entry point fails before it touches any files.
    /// </summary>
    private async Task<string> getSourceVersion(string instanceId)
    {
        var syncerData = await _syncServer.GetSyncerData(instanceId);

        if (syncerData == null)
            throw new KeyNotFoundException(instanceId);

        return syncerData.Version;
    }

    public async ValueTask<bool> CheckNewVersion(string instanceId)
    {
        var sourceVersion = await getSourceVersion(instanceId);
        return await _patchVersion.CheckNewVersion(instanceId, sourceVersion);
    }

    public async ValueTask ForcePatch(string instanceId, IProgress<PatchEventArgs>? messageEvent, IProgress<ByteProgress>? progressEvent,
        CancellationToken cancellationToken)
    {
        var sourceVersion = await getSourceVersion(instanceId);
        await patch(instanceId, true, messageEvent, progressEvent, cancellationToken);
        // The version is stored only after patch returns. A failed or cancelled run therefore
        // leaves the old version in place, and the next Patch still sees a new version.
        await _patchVersion.UpdateVersion(instanceId, sourceVersion);
    }
    
    public async ValueTask Patch(string instanceId, IProgress<PatchEventArgs>? messageEvent, IProgress<ByteProgress>? progressEvent,
        CancellationToken cancellationToken)
    {
        var sourceVersion = await getSourceVersion(instanceId);
        // When the stored version already matches, isNewVersion is false. Only always-update files
        // then get a full comparison, and nothing outside those patterns is deleted.
        var isNewVersion = await _patchVersion.CheckNewVersion(instanceId, sourceVersion);

        await patch(instanceId, isNewVersion, messageEvent, progressEvent, cancellationToken);
        
        if (isNewVersion)
            await _patchVersion.UpdateVersion(instanceId, sourceVersion);
    }

    private async ValueTask patch(string instanceId, bool isNewVersion, IProgress<PatchEventArgs>? messageEvent, IProgress<ByteProgress>? progressEvent,
        CancellationToken cancellationToken)
    {
        _logger.LogInformation("Start patch for {InstanceId}, new version: {IsNewVersion}", instanceId, isNewVersion);

        var syncerData = await _syncServer.GetSyncerData(instanceId);
        if (syncerData == null)
            throw new KeyNotFoundException(instanceId);

        var pathOptions = new PathOptions();
        var localDir = _launcherPath.GetGameDirectory(instanceId);
        var progressAggregator = new ConcurrentByteProgressAggregator();

        var options = new SyncerOptions
        {
            Excludes = syncerData.Excludes,
            CancellationToken = cancellationToken,
            FileProgress = new SyncProgress<FileProgressEvent>(e =>
            {
                messageEvent?.Report(new PatchEventArgs("패치 설치 중", e.TotalFiles, e.ProgressedFiles));
            }),
            ByteProgress = new SyncProgress<SyncFileByteProgress>(e => { progressAggregator.Report(e.Progress); })
        };

        var comparerFactory = new LocalFileComparerFactory();
        IFileComparer syncFileCompare;
        // For a new version, every file is compared with the full comparer. Otherwise the
        // always-update patterns get the full comparer, and "**", added after them, uses the fast
        // comparer.
        if (isNewVersion)
        {
            syncFileCompare = comparerFactory.CreateFullComparer();
        }
        else
        {
            var compositeComparer = new CompositeFileComparerWithGlob();
            foreach (var alwaysUpdatePattern in syncerData.AlwaysUpdates)
            {
                compositeComparer.Add(alwaysUpdatePattern, comparerFactory.CreateFullComparer());
            }

            compositeComparer.Add("**", comparerFactory.CreateFastComparer());
            syncFileCompare = compositeComparer;
        }

        var syncer = new LocalSyncer(localDir, pathOptions, new ParallelSyncFilePairSyncer());
        var syncTask = syncer.CompareAndSyncFiles(syncerData.SyncFiles, syncFileCompare, options);

        // Polls every 200 ms while the sync runs and pushes the aggregated byte progress, because
        // the per-file byte events only feed the aggregator.
        while (!syncTask.IsCompleted)
        {
            await Task.Delay(200);
            progressEvent?.Report(progressAggregator.AggregateProgress());
        }

        var result = await syncTask;
        var alwaysUpdatePatterns = syncerData.AlwaysUpdates.Select(Glob.Parse).ToList();
        var deleteFiles = result.DeletedFiles.Where(file =>
            isNewVersion || alwaysUpdatePatterns.Any(pattern => pattern.IsMatch(file.Path.SubPath)));

        // deleteFiles is a lazy query, so the filter runs once for this logging loop and again
        // inside DeleteLocalFiles. The globs are parsed beforehand, so each run costs only the
        // matching.
        foreach (var file in deleteFiles)
        {
            _logger.LogInformation("Delete file: {FilePath}", file.Path.GetFullPath());
        }

        syncer.DeleteLocalFiles(deleteFiles);
        // One last report after deletion gives the final totals, since the polling loop can exit
        // before its last delay picks up the final bytes.
        progressEvent?.Report(progressAggregator.AggregateProgress());
    }
}
