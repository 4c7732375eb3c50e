/*
 * Maps every AuthCodeException, in any context, to one fixed report with no link, ErrorObject or
 * ErrorLog.
 */
using BelroNia.ErrorReporter.Abstractions;
using XboxAuthNet.OAuth.CodeFlow;

namespace BelroNia.ErrorReporter.ExceptionReporters;

public class AuthCodeExceptionReporter : ExceptionReporterBase<AuthCodeException>
{
    public override ErrorReport? CreateExceptionReport(AuthCodeException ex, string context)
    {
        return new ErrorReport
        {
            Id = nameof(AuthCodeException),
            Message = "Microsoft 로그인 중 오류가 발생했습니다\n잠시 후 다시 시도해 보세요",
        };
    }
}
