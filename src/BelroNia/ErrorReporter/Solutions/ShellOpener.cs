/*
 * Opens the report's Link through ShellUtils and returns an already completed task.
 */
using BelroNia.ErrorReporter.Abstractions;
using BelroNia.Utils;

namespace BelroNia.ErrorReporter.Solutions;

public class ShellOpener : IErrorSolution
{
    public string Name => "열기";

    public ValueTask Execute(ErrorReport report, CancellationToken cancellationToken)
    {
        ShellUtils.OpenUrl(report.Link);
        return ValueTask.CompletedTask;
    }
}
