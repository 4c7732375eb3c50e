/*
 * Lists game instance ids and loads one instance by id, which may be null.
 */
namespace BelroNia.Game.Instance;

public interface IGameInstanceProvider
{
    ValueTask<IEnumerable<string>> GetInstances();
    ValueTask<GameInstance?> GetInstance(string id);
}
