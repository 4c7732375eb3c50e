/*
 * Immutable description of one game instance, holding its id, display name, patcher names and
 * launcher type, all set once by the constructor.
 */
namespace BelroNia.Game.Instance;
public class GameInstance
{
    public GameInstance(string id, string name, IEnumerable<string> patchers, string launcherType)
    {
        Id = id;
        DisplayName = name;
        Patchers = patchers;
        LauncherType = launcherType;
    }

    public string Id { get; }
    public string DisplayName { get; }
    public IEnumerable<string> Patchers { get; }
    public string LauncherType { get; }
}
