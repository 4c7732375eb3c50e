/*
 * Finds metadata for a game instance by asking each registered provider in order. It returns the
 * first non-null answer, or null when no provider recognizes the id.
 */
namespace BelroNia.Game.InstanceServer;

public class InstanceMetadataService
{
    private IEnumerable<IInstanceMetadataProvider> _providers;

    public InstanceMetadataService(IEnumerable<IInstanceMetadataProvider> providers)
    {
        _providers = providers;
    }
    
    public async Task<GameInstanceMetadata?> GetMetadata(string instanceId)
    {
        foreach (var provider in _providers)
        {
            var metadata = await provider.GetMetadata(instanceId);

            if (metadata != null)
            {
                return metadata;
            }
        }
            
        return null;
    }
}
