// Replacement for the unserved FishSyncClient package: byte progress of downloads.
namespace FishSyncClient.Progress;

public readonly record struct ByteProgress(long TotalBytes, long ProgressedBytes)
{
    public double GetRatio() => (double)ProgressedBytes / TotalBytes;
}

// Sums the progress that the syncer reports: each file reports (its size, 0) when it starts,
// then (0, bytes) for each chunk it writes.
public class ConcurrentByteProgressAggregator
{
    private long _totalBytes;
    private long _progressedBytes;

    public void Report(ByteProgress progress)
    {
        Interlocked.Add(ref _totalBytes, progress.TotalBytes);
        Interlocked.Add(ref _progressedBytes, progress.ProgressedBytes);
    }

    public ByteProgress AggregateProgress() =>
        new(Interlocked.Read(ref _totalBytes), Interlocked.Read(ref _progressedBytes));
}
