// Replacement for the unserved CmlLib.Core package: install progress.
namespace CmlLib.Core.Installers;

public record InstallerProgressChangedEventArgs(int TotalTasks, int ProgressedTasks);

// reports on the caller's thread, unlike Progress<T>
public class SyncProgress<T>(Action<T> handler) : IProgress<T>
{
    public void Report(T value) => handler(value);
}
