/*
 * Entry that holds a set of game option key-value pairs under an Id.
 */
namespace BelroNia.Configs;

[ConfigCollection("MinecraftOption")]
public class MinecraftOptionConfig : IConfigCollectionItem
{
    public string Id { get; set; } = "";
    public Dictionary<string, string> Options { get; set; } = new();
}
