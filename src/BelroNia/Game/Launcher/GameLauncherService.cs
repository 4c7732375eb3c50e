/*
 * Picks an IGameLauncher by type name. A launcher's name is its GameLauncherAttribute TypeName, or
 * its class name when the attribute is absent. The first match in registration order wins.
 */
using System.Reflection;

namespace BelroNia.Game.Launcher;
public class GameLauncherService
{
    private readonly IEnumerable<IGameLauncher> _launchers;

    public GameLauncherService(IEnumerable<IGameLauncher> launchers)
    {
        _launchers = launchers;
    }

    public IGameLauncher? GetLauncher(string typeName)
    {
        return _launchers.FirstOrDefault(launcher =>
        {
            // String == is an ordinal, case-sensitive comparison, so "cmllibminecraftlauncher"
            // does not match.
            return getTypeName(launcher.GetType())== typeName;
        });
    }

    public IGameLauncher GetRequiredLauncher(string typeName)
    {
        // Turns the null from GetLauncher into a KeyNotFoundException that carries the requested
        // name.
        return GetLauncher(typeName) ?? throw new KeyNotFoundException(typeName);
    }

    private string getTypeName(Type type)
    {
        var attr = type.GetCustomAttribute<GameLauncherAttribute>();
        if (attr is null)
        {
            return type.Name;
        }
        else
        {
            return attr.TypeName;
        }
    }
}
