/*
 * Per-instance entry with an optional display name, a list of patcher types and one launcher type.
 */
namespace BelroNia.Configs;

[ConfigCollection("Instances")]
public class InstanceConfig : IConfigCollectionItem
{
    public string Id { get; set; } = "";
    public string? DisplayName { get; set; }
    public IEnumerable<string> PatcherType { get; set; } = [];
    public string LauncherType { get; set; } = "";
}
