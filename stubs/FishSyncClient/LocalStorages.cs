// Replacement for the unserved FishSyncClient package: checksums of local files.
namespace FishSyncClient.LocalStorages;

public static class StreamChecksumExtensions
{
    public static string ComputeSHA1(this Stream stream) => ChecksumAlgorithms.ComputeSHA1(stream);
}
