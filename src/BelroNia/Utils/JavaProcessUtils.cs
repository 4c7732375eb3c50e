/*
 * Force-ends every process named java or javaw and reports, for each one, whether the kill worked.
 */
using System.Diagnostics;

namespace BelroNia.Utils;

public record ProcessKillResult(Process Process, bool IsSuccess, Exception? Error);

public static class JavaProcessUtils
{
    // ends every java/javaw process
    public static IEnumerable<ProcessKillResult> KillAllJava()
    {
        var results = new List<ProcessKillResult>();
        foreach (var process in Process.GetProcessesByName("java").Concat(Process.GetProcessesByName("javaw")))
        {
            try
            {
                process.Kill();
                results.Add(new(process, true, null));
            }
            catch (Exception ex)
            {
                // A failed kill is recorded with its exception instead of being thrown, so the
                // remaining processes are still tried.
                results.Add(new(process, false, ex));
            }
        }

        return results;
    }
}
