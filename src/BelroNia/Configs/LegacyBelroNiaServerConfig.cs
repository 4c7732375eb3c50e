/*
 * Entry of the legacy server collection, holding an optional endpoint and a flag for SRV
 * resolving.
 */
namespace BelroNia.Configs;

[ConfigCollection("LegacyBelroNiaServer")]
public class LegacyBelroNiaServerConfig : IConfigCollectionItem
{
    public string Id { get; set; } = "";
    public string? Endpoint { get; set; }
    public bool EnableSRVResolving { get; set; }
}
