/*
 * Class attribute that gives a launcher the type name GameLauncherService matches against, in
 * place of its class name.
 */
namespace BelroNia.Game.Launcher;

[AttributeUsage(AttributeTargets.Class)]
public class GameLauncherAttribute : Attribute
{
    public string TypeName { get; }

    public GameLauncherAttribute(string typeName)
    {
        TypeName = typeName;
    }
}
