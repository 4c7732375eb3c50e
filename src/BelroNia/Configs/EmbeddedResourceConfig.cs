/*
 * Config entries that list embedded resources under an Id. Each item gives the resource key, its
 * target path, the expected size and a SHA-1 checksum.
 */
namespace BelroNia.Configs;

[ConfigCollection("EmbeddedResource")]
public class EmbeddedResourceConfig : IConfigCollectionItem
{
    public string Id { get; set; } = "";
    public IEnumerable<EmbeddedResourceItemConfig> Items { get; set; } = [];
}

public class EmbeddedResourceItemConfig
{
    // relative to the game directory
    public string Path { get; set; } = "";
    public string Key { get; set; } = "";
    public long Size { get; set; }
    public string Sha1Checksum { get; set; } = "";
}
