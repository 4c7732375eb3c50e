// Replacement for the unserved FishSyncClient package: brings a local folder in line with a server's file list.
using DotNet.Globbing;
using FishSyncClient.FileComparers;
using FishSyncClient.Files;
using FishSyncClient.Progress;

namespace FishSyncClient.Syncer;

public record FileProgressEvent(int TotalFiles, int ProgressedFiles);

public record SyncFileByteProgress(SyncFile File, ByteProgress Progress);

public class SyncerOptions
{
    public IEnumerable<string> Excludes { get; set; } = [];
    public CancellationToken CancellationToken { get; set; }
    public IProgress<FileProgressEvent>? FileProgress { get; set; }
    public IProgress<SyncFileByteProgress>? ByteProgress { get; set; }
}

public class SyncResult
{
    // local files that the server list lacks and no exclude matches; reported, not deleted
    public IReadOnlyList<SyncFile> DeletedFiles { get; init; } = [];
}

public class ParallelSyncFilePairSyncer
{
    public async Task SyncFiles(IReadOnlyList<(SyncFile Source, RootedPath Target)> pairs, SyncerOptions options)
    {
        var progressed = 0;
        options.FileProgress?.Report(new FileProgressEvent(pairs.Count, 0));
        var parallel = new ParallelOptions { MaxDegreeOfParallelism = 4, CancellationToken = options.CancellationToken };
        await Parallel.ForEachAsync(pairs, parallel, async (pair, ct) =>
        {
            await syncFile(pair.Source, pair.Target, options.ByteProgress, ct);
            options.FileProgress?.Report(new FileProgressEvent(pairs.Count, Interlocked.Increment(ref progressed)));
        });
    }

    private static async Task syncFile(SyncFile source, RootedPath target, IProgress<SyncFileByteProgress>? progress, CancellationToken ct)
    {
        var path = target.GetFullPath();
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        progress?.Report(new SyncFileByteProgress(source, new ByteProgress(source.Size, 0)));

        await using var input = await source.OpenRead(ct);
        await using var output = File.Create(path);
        var buffer = new byte[81920];
        int read;
        while ((read = await input.ReadAsync(buffer, ct)) > 0)
        {
            await output.WriteAsync(buffer.AsMemory(0, read), ct);
            progress?.Report(new SyncFileByteProgress(source, new ByteProgress(0, read)));
        }
    }
}

public class LocalSyncer
{
    private readonly string _root;
    private readonly PathOptions _pathOptions;
    private readonly ParallelSyncFilePairSyncer _pairSyncer;

    public LocalSyncer(string root, PathOptions pathOptions, ParallelSyncFilePairSyncer pairSyncer)
    {
        _root = root;
        _pathOptions = pathOptions;
        _pairSyncer = pairSyncer;
    }

    public async Task<SyncResult> CompareAndSyncFiles(IEnumerable<SyncFile> sources, IFileComparer comparer, SyncerOptions options)
    {
        var sourceList = sources.ToList();
        var pairs = sourceList
            .Select(source => (Source: source, Target: RootedPath.Create(_root, source.Path.SubPath, _pathOptions)))
            .Where(pair => !comparer.AreEqual(pair.Source, pair.Target))
            .ToList();
        await _pairSyncer.SyncFiles(pairs, options);

        var serverPaths = sourceList.Select(source => source.Path.SubPath).ToHashSet();
        var excludes = options.Excludes.Select(Glob.Parse).ToList();
        var deleted = RootedPath.FromDirectory(_root, _pathOptions)
            .Where(local => !serverPaths.Contains(local.SubPath))
            .Where(local => !excludes.Any(exclude => exclude.IsMatch(local.SubPath)))
            .Select(local => new SyncFile(local, new FileInfo(local.GetFullPath()).Length, null))
            .ToList();

        return new SyncResult { DeletedFiles = deleted };
    }

    public void DeleteLocalFiles(IEnumerable<SyncFile> files)
    {
        foreach (var file in files)
            File.Delete(file.Path.GetFullPath());
    }
}
