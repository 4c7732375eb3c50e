/*
 * Turns an error report into a report, given the raw error and its context.
 */
namespace BelroNia.ErrorReporter.Abstractions;

public interface IErrorReportProcessor
{
    ErrorReport Process(ErrorReport report, object error, string context);
}
