/*
 * Builds an error report from any object and context, or returns null.
 */
namespace BelroNia.ErrorReporter.Abstractions;

public interface IErrorReporter
{
    ErrorReport? CreateErrorReport(object obj, string context);
}
