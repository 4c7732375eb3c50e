/*
 * Carries a progress message with the total and completed task counts; FishSyncPatcher fills these
 * with file counts.
 */
namespace BelroNia.Game.Patch;

public class PatchEventArgs
{
    public PatchEventArgs(string message, int total, int progressed)
    {
        Message = message;
        TotalTasks = total;
        ProgressedTasks = progressed;
    }

    public string Message { get; }
    public int TotalTasks { get; }
    public int ProgressedTasks { get; }
}
