/*
 * A named, cancellable action that runs for a given error report.
 */
namespace BelroNia.ErrorReporter.Abstractions;

public interface IErrorSolution
{
    string Name { get; }
    ValueTask Execute(ErrorReport report, CancellationToken cancellationToken);
}
