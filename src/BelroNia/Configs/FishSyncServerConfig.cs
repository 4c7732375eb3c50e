/*
 * Entry of the FishSync server collection, holding a host and an optional bucket id.
 */
namespace BelroNia.Configs;

[ConfigCollection("FishSyncServer")]
public class FishSyncServerConfig : IConfigCollectionItem
{
    public string Id { get; set; } = "";
    public string Host { get; set; } = "";
    public string? BucketId { get; set; }
}
