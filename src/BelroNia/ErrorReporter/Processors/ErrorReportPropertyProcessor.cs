/*
 * Copies the original error object and context into the report wherever the reporter left them
 * null, and adds a default log for exceptions.
 */
using BelroNia.ErrorReporter.Abstractions;

namespace BelroNia.ErrorReporter.Processors;

public class ErrorReportPropertyProcessor : IErrorReportProcessor
{
    public ErrorReport Process(ErrorReport report, object error, string context)
    {
        if (report.ErrorObject == null)
        {
            report.ErrorObject = error;
        }

        if (report.ErrorLog == null)
        {
            // Only exceptions get a default log, prefixed with the HResult; any other error keeps
            // a null log.
            if (error is Exception ex)
            {
                report.ErrorLog = $"HResult: {ex.HResult}\n{ex}";
            }
        }

        if (report.ErrorContext == null)
        {
            report.ErrorContext = context;
        }

        return report;
    }
}
