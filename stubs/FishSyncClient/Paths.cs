// Replacement for the unserved FishSyncClient package: paths relative to a root folder.
namespace FishSyncClient;

public class PathOptions
{
}

public class RootedPath
{
    private RootedPath(string root, string subPath)
    {
        Root = root;
        SubPath = subPath;
    }

    internal string Root { get; }

    // always '/'-separated, relative to Root
    public string SubPath { get; }

    public string GetFullPath() => Path.GetFullPath(Path.Combine(Root, SubPath));

    public static RootedPath Create(string root, string subPath, PathOptions options) =>
        new(root, subPath.Replace('\\', '/').TrimStart('/'));

    public static IEnumerable<RootedPath> FromDirectory(string root, PathOptions options)
    {
        if (!Directory.Exists(root))
            return [];
        return Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories)
            .Select(file => Create(root, Path.GetRelativePath(root, file), options));
    }
}

public static class ChecksumAlgorithms
{
    // lower-case hex SHA-1 of the rest of the stream
    public static string ComputeSHA1(Stream stream) =>
        Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(stream)).ToLowerInvariant();
}
