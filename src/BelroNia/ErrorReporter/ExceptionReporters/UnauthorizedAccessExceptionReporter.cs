/*
 * Maps every UnauthorizedAccessException, in any context, to one fixed report with a help link.
 * Because it never returns null, ExceptionReporter never falls through to the inner exception of
 * this type.
 */
using BelroNia.ErrorReporter.Abstractions;

namespace BelroNia.ErrorReporter.ExceptionReporters;

public class UnauthorizedAccessExceptionReporter : ExceptionReporterBase<UnauthorizedAccessException>
{
    public override ErrorReport? CreateExceptionReport(UnauthorizedAccessException ex, string context)
    {
        return new ErrorReport
        {
            Id = nameof(UnauthorizedAccessException),
            Message = "파일 엑세스 권한이 없습니다.\nPC 재부팅 혹은 백신 설정이 필요합니다.",
            Link = "https://launcher-docs.example/error_posts/E_E_04.html",
        };
    }
}
