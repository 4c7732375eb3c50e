/*
 * Zip patch entry holding an optional patch version, a resource key, and include and exclude path
 * lists.
 */
namespace BelroNia.Configs;

[ConfigCollection("ZipPatch")]
public class ZipPatchConfig : IConfigCollectionItem
{
    public string Id { get; set; } = "";
    public string? PatchVersion { get; set; }
    public string ResourceKey { get; set; } = "";
    public IEnumerable<string> Includes { get; set; } = [];
    public IEnumerable<string> Excludes { get; set; } = [];
}
