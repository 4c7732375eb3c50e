/*
 * Per-instance metadata entry whose fields match those of BelroNiaHubResponse: start version, SRV
 * flag, last update time, notice and quick-multiplayer server.
 */
namespace BelroNia.Configs;

[ConfigCollection("InstanceMetadata")]
public class InstanceMetadataConfig : IConfigCollectionItem
{
    public string Id { get; set; } = "";
    public string? StartVersion { get; set; }
    public bool EnableSRVResolving { get; set; }
    public DateTimeOffset LastUpdatedAt { get; set; }
    public string? Notice { get; set; }
    public string? QuickMultiplayerServer { get; set; }
}
