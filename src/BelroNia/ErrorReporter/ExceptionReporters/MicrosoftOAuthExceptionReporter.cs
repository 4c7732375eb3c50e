/*
 * Maps every MicrosoftOAuthException to a fixed message. The log lists the OAuth error,
 * description and error codes, followed by the exception's full text.
 */
using System.Text;
using BelroNia.ErrorReporter.Abstractions;
using XboxAuthNet.OAuth;

namespace BelroNia.ErrorReporter.ExceptionReporters;

public class MicrosoftOAuthExceptionReporter : ExceptionReporterBase<MicrosoftOAuthException>
{
    public override ErrorReport CreateExceptionReport(MicrosoftOAuthException ex, string context)
    {
        var report = new ErrorReport
        {
            Id = nameof(MicrosoftOAuthException),
            Message = "Microsoft 로그인 중 오류가 발생했습니다",
            ErrorObject = ex,
            ErrorLog = new StringBuilder()
                .Append($"Error: {ex.Error}\n")
                .Append($"ErrorDescription: {ex.ErrorDescription}\n")
                .Append($"ErrorCodes: {string.Join(",", ex.ErrorCodes ?? Array.Empty<int>())}\n")
                .ToString() + ex,
        };

        return report;
    }
}
