/*
 * Creates the directory that would hold a path, and skips paths with no directory part.
 */
namespace BelroNia.Internals;

internal static class IOUtil
{
    public static void CreateParentDirectory(string path)
    {
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);
    }
}
