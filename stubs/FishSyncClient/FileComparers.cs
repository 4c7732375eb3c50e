// Replacement for the unserved FishSyncClient package: does a local file already match a server file?
using DotNet.Globbing;
using FishSyncClient.Files;

namespace FishSyncClient.FileComparers;

public interface IFileComparer
{
    bool AreEqual(SyncFile source, RootedPath local);
}

public class LocalFileComparerFactory
{
    public IFileComparer CreateFullComparer() => new LocalFileComparer(true);
    public IFileComparer CreateFastComparer() => new LocalFileComparer(false);
}

internal class LocalFileComparer(bool compareChecksum) : IFileComparer
{
    public bool AreEqual(SyncFile source, RootedPath local)
    {
        var file = new FileInfo(local.GetFullPath());
        if (!file.Exists || file.Length != source.Size)
            return false;
        if (!compareChecksum || string.IsNullOrEmpty(source.Sha1))
            return true;
        using var stream = file.OpenRead();
        return ChecksumAlgorithms.ComputeSHA1(stream) == source.Sha1.ToLowerInvariant();
    }
}

public class CompositeFileComparerWithGlob : IFileComparer
{
    private readonly List<(Glob Pattern, IFileComparer Comparer)> _comparers = new();

    public void Add(string pattern, IFileComparer comparer) => _comparers.Add((Glob.Parse(pattern), comparer));

    public bool AreEqual(SyncFile source, RootedPath local)
    {
        foreach (var (pattern, comparer) in _comparers)
        {
            if (pattern.IsMatch(source.Path.SubPath))
                return comparer.AreEqual(source, local);
        }
        return false;
    }
}
