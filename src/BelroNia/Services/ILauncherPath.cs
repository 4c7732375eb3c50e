/*
 * Resolves per-instance game directories and the shared launcher data directory.
 */
namespace BelroNia.Services;

public interface ILauncherPath
{
    string GetGameDirectory(string instanceId);
    string GetDataDirectory();
}
