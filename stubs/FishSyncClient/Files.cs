// Replacement for the unserved FishSyncClient package: files to sync, local or served over HTTP.
namespace FishSyncClient.Files;

public class SyncFile
{
    public SyncFile(RootedPath path, long size, string? sha1)
    {
        Path = path;
        Size = size;
        Sha1 = sha1;
    }

    public RootedPath Path { get; }
    public long Size { get; }
    public string? Sha1 { get; }

    public virtual Task<Stream> OpenRead(CancellationToken cancellationToken) =>
        Task.FromResult<Stream>(File.OpenRead(Path.GetFullPath()));
}

public class HttpSyncFile : SyncFile
{
    private readonly HttpClient _httpClient;

    public HttpSyncFile(string subPath, long size, string? sha1, Uri url, HttpClient httpClient)
        : base(RootedPath.Create("", subPath, new PathOptions()), size, sha1)
    {
        Url = url;
        _httpClient = httpClient;
    }

    public Uri Url { get; }

    public override async Task<Stream> OpenRead(CancellationToken cancellationToken)
    {
        var res = await _httpClient.GetAsync(Url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        res.EnsureSuccessStatusCode();
        return await res.Content.ReadAsStreamAsync(cancellationToken);
    }
}
