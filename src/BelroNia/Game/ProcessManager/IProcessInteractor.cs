/*
 * Receives callbacks when a game process starts, writes an output line, and exits.
 */
using System.Diagnostics;

namespace BelroNia.Game.ProcessManager;

public interface IProcessInteractor
{
    void OnProcessStarted(Process process);
    void OnProcessOutput(Process process, string msg);
    void OnProcessExited(Process process);
}
