/*
 * Lists a bucket's files from a FishSync host through the cached ApiClient. It then turns each
 * entry into a downloadable sync file, all sharing one retrying HttpClient.
 */
using FishSyncClient.Files;

namespace BelroNia.Servers;

public class FishBucketFiles
{
    public DateTimeOffset LastUpdated { get; set; }
    public IEnumerable<SyncFileEntry> Files { get; set; } = [];
}

public class FishSyncServerApi
{
    private readonly ApiClient _api;
    private readonly IHttpClientFactory _httpClientFactory;

    public FishSyncServerApi(ApiClient api, IHttpClientFactory httpClientFactory)
    {
        _api = api;
        _httpClientFactory = httpClientFactory;
    }

    public Task<FishBucketFiles> GetBucketFiles(string host, string bucketId)
    {
        return _api.Get<FishBucketFiles>($"{host.TrimEnd('/')}/buckets/{bucketId}/files");
    }

    public IEnumerable<SyncFile> ConvertToSyncFiles(FishBucketFiles result)
    {
        var client = _httpClientFactory.CreatePollyClient();
        // ToList builds every SyncFile at once, so all of them hold the single client created
        // above.
        return result.Files.Select(file => file.ToSyncFile(client)).ToList();
    }
}
