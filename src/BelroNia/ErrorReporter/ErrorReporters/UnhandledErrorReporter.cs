/*
 * Always returns a report for any object. An exception keeps its own message and uses its full
 * ToString as the log; any other object gets a generic message and its ToString. Both cases use
 * the same Id and record the context.
 */
using BelroNia.ErrorReporter.Abstractions;

namespace BelroNia.ErrorReporter.ErrorReporters;

public class UnhandledErrorReporter : IErrorReporter
{
    public ErrorReport CreateErrorReport(object obj, string context)
    {
        if (obj is Exception ex)
        {
            return new ErrorReport
            {
                Id = nameof(Exception) + "_unknown",
                ErrorObject = ex,
                Message = ex.Message,
                ErrorLog = ex.ToString(),
                ErrorContext = context,
            };
        }

        return new ErrorReport
        {
            Id = nameof(Exception) + "_unknown",
            ErrorObject = obj,
            Message = "알 수 없는 오류 발생",
            ErrorLog = obj.ToString(),
            ErrorContext = context,
        };
    }
}
