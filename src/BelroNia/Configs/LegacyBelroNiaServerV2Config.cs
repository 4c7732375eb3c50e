/*
 * Entry for the second legacy server format. Beyond the endpoint and SRV flag, it holds the game
 * server address, a start version, and path lists to always update or to exclude.
 */
namespace BelroNia.Configs;

[ConfigCollection("LegacyBelroNiaServerV2")]
public class LegacyBelroNiaServerV2Config : IConfigCollectionItem
{
    public string Id { get; set; } = "";
    public string? Endpoint { get; set; }
    public bool EnableSRVResolving { get; set; }
    public string? GameServerIp { get; set; }
    public string? StartVersion { get; set; }
    public IEnumerable<string> AlwaysUpdates { get; set; } = [];
    public IEnumerable<string> Excludes { get; set; } = [];
}
