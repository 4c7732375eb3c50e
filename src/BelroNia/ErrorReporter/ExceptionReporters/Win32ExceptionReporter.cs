/*
 * Reports a Win32Exception only for one native error code, reusing the exception's own message and
 * adding a help link. Any other code returns null, so further reporters or the inner exception are
 * tried.
 */
using System.ComponentModel;
using BelroNia.ErrorReporter.Abstractions;

namespace BelroNia.ErrorReporter.ExceptionReporters;

public class Win32ExceptionReporter : ExceptionReporterBase<Win32Exception>
{
    public override ErrorReport? CreateExceptionReport(Win32Exception ex, string context)
    {
        if (ex.NativeErrorCode == -2146893008)
        {
            // https://github.com/dotnet/runtime/issues/51872
            return new ErrorReport
            {
                Id = nameof(Win32Exception) + "_decrypted",
                Message = ex.Message,
                Link = "https://launcher-docs.example/error_posts/E_E_05.html",
            };
        }

        return null;
    }
}
