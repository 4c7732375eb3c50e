using FishSyncClient.Files;

namespace BelroNia.Servers;

// a file entry of the update servers' file lists
public class SyncFileEntry
{
    public string Path { get; set; } = "";
    public long Size { get; set; }
    public string? Sha1 { get; set; }
    public string Url { get; set; } = "";

    /// <summary>
    /// new Uri throws when Url is empty or not absolute.
    /// </summary>
    public SyncFile ToSyncFile(HttpClient httpClient) => new HttpSyncFile(Path, Size, Sha1, new Uri(Url), httpClient);
}
