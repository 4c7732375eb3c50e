/*
 * Merges every registered IGameInstanceProvider. Listing joins each provider's ids in registration
 * order, and lookup returns the first provider's non-null result.
 */
namespace BelroNia.Game.Instance;
public class GameInstanceService
{
    private readonly IEnumerable<IGameInstanceProvider> _providers;
    private readonly List<GameInstance> _instances = new();

    public GameInstanceService(IEnumerable<IGameInstanceProvider> providers)
    {
        _providers = providers;
    }

    public async ValueTask<IEnumerable<string>> GetInstances()
    {
        var instances = Enumerable.Empty<string>();
        foreach (var provider in _providers)
        {
            // Each provider's result is awaited in turn. Ids that two providers share stay in the
            // list twice.
            instances = instances.Concat(await provider.GetInstances());
        }

        return instances;
    }

    public async ValueTask<GameInstance?> GetInstance(string id)
    {
        foreach (var provider in _providers)
        {
            var instance = await provider.GetInstance(id);
            if (instance is not null)
            {
                return instance;
            }
        }

        // Null only when every provider returned null for this id.
        return null;
    }
}
