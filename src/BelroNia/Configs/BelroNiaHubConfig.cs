/*
 * Entry of the BelroNiaHub config collection, holding the hub's base url.
 */
namespace BelroNia.Configs;

[ConfigCollection("BelroNiaHub")]
public class BelroNiaHubConfig : IConfigCollectionItem
{
    public string Id { get; set; } = "";
    public string BaseUrl { get; set; } = "";
}
