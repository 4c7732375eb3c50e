/*
 * Lists instance ids synchronously and loads each instance's metadata asynchronously; the result
 * may be null.
 */
namespace BelroNia.Game.InstanceServer;

public interface IInstanceMetadataProvider
{
    IEnumerable<string> GetInstanceIds();
    ValueTask<GameInstanceMetadata?> GetMetadata(string instanceId);
}
