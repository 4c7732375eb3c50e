/*
 * Asynchronously creates a game process for the given instance id.
 */
namespace BelroNia.Game.Launcher;

public interface IGameLauncher
{
    Task<GameProcess> CreateProcess(string instanceId);
}
