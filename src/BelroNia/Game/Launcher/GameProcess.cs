/*
 * Wraps a built process and forwards its lifecycle to the registered interactors. Start forces
 * redirected UTF-8 output, hooks the output and exit events, starts the process and begins
 * asynchronous reading, then calls OnProcessStarted. Interactors added before Start get every
 * callback.
 */
using BelroNia.Game.ProcessManager;
using System.Diagnostics;
using System.Text;

namespace BelroNia.Game.Launcher;
public class GameProcess : IDisposable
{
    private readonly List<IProcessInteractor> _interactors = new();

    public GameProcess(Process process, string instanceId)
    {
        Process = process;
        InstanceId = instanceId;
    }

    public Process Process { get; }
    public string InstanceId { get; }

    public void AddProcessInteractor(IProcessInteractor interactor)
    {
        _interactors.Add(interactor);
    }

    public void Start()
    {
        // Redirecting standard streams requires UseShellExecute to be false, or Process.Start
        // throws.
        Process.StartInfo.UseShellExecute = false;
        Process.StartInfo.RedirectStandardError = true;
        Process.StartInfo.RedirectStandardOutput = true;
        Process.StartInfo.StandardOutputEncoding = Encoding.UTF8;
        Process.StartInfo.StandardErrorEncoding = Encoding.UTF8;
        Process.ErrorDataReceived += Process_DataReceived;
        Process.OutputDataReceived += Process_DataReceived;
        Process.Exited += Process_Exited;
        // Without this, the Exited event is never raised and OnProcessExited never runs.
        Process.EnableRaisingEvents = true;
        Process.Start();
        // BeginErrorReadLine and BeginOutputReadLine work only after Start. Output lines can reach
        // interactors before OnProcessStarted is called below.
        Process.BeginErrorReadLine();
        Process.BeginOutputReadLine();

        foreach (var interactor in _interactors)
        {
            interactor.OnProcessStarted(Process);
        }
    }

    private void Process_DataReceived(object sender, DataReceivedEventArgs e)
    {
        // A null Data marks the end of a stream and is not forwarded.
        if (e.Data is null)
            return;

        foreach (var interactor in _interactors)
        {
            // Lines from stdout and stderr go to the same callback, without telling which stream
            // they came from.
            interactor.OnProcessOutput(Process, e.Data);
        }
    }

    private void Process_Exited(object? sender, EventArgs e)
    {
        foreach (var interactor in _interactors)
        {
            interactor.OnProcessExited(Process);
        }
    }

    public void Kill()
    {
        Process.Kill();
    }

    public void Dispose()
    {
        // Releases the Process object without killing the running program.
        Process.Dispose();
    }
}
