/*
 * Mutable server-side details for an instance: start version, notice, quick-join server address,
 * SRV flag and last update time.
 */
namespace BelroNia.Game.InstanceServer;
public class GameInstanceMetadata
{
    public string? Id { get; set; }
    public string? StartVersion { get; set; }
    public string? Notice { get; set; }
    public string? QuickMultiplayerServer { get; set; }
    public bool EnableSRVResolving { get; set; }
    public DateTimeOffset LastUpdatedAt { get; set; }
}
