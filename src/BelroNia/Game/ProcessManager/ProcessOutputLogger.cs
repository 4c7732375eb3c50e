/*
 * Forwards a launched process's start and output to the app's logger at Information level. Start
 * is logged with the process id, each output line becomes one entry, and exit is ignored.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace BelroNia.Game.ProcessManager;

public class ProcessOutputLogger : IProcessInteractor
{
    private readonly Microsoft.Extensions.Logging.ILogger<ProcessOutputLogger> _logger;

    public ProcessOutputLogger(Microsoft.Extensions.Logging.ILogger<ProcessOutputLogger> logger)
    {
        _logger = logger;
    }

    public void OnProcessExited(Process process)
    {
    }

    public void OnProcessOutput(Process process, string msg)
    {
        _logger.LogInformation("Process output: {Message}", msg);
    }

    public void OnProcessStarted(Process process)
    {
        _logger.LogInformation("Process started: {Pid}", process.Id);
    }
}
