/*
 * Keeps the most recent 128 lines a game process printed in a circular buffer, which is cleared
 * whenever a process starts. Every access locks the buffer, so output callbacks, Clear and GetLogs
 * can run on different threads. GetLogs joins the retained lines oldest first, separated by
 * newlines.
 */
using System.Diagnostics;
using BelroNia.Internals;

namespace BelroNia.Game.ProcessManager;

public class ProcessOutputStorage : IProcessInteractor
{
    private readonly CircularList<string> _list;

    public ProcessOutputStorage()
    {
        _list = new CircularList<string>(128);
    }

    public void Clear()
    {
        lock (_list)
        {
            _list.Clear();
        }
    }

    public void OnProcessExited(Process process)
    {
    }

    public void OnProcessOutput(Process process, string msg)
    {
        lock (_list)
        {
            // Any exception from Add is discarded, so the output callback never throws.
            try
            {
                _list.Add(msg);
            }
            catch
            {
            }
        }
    }

    public void OnProcessStarted(Process process)
    {
        Clear();
    }

    public string GetLogs()
    {
        lock (_list)
        {
            return string.Join('\n', _list.AsEnumerable());
        }
    }
}
