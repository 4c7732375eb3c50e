/*
 * Maps every HttpRequestException, in any context, to a fixed prefix followed by the exception's
 * own message, plus a fixed help link.
 */
using BelroNia.ErrorReporter.Abstractions;

namespace BelroNia.ErrorReporter.ExceptionReporters;

public class HttpRequestExceptionReporter : ExceptionReporterBase<HttpRequestException>
{
    public override ErrorReport CreateExceptionReport(HttpRequestException ex, string context)
    {
        return new ErrorReport
        {
            Id = nameof(HttpRequestException),
            Message = "서버와의 통신 중에 문제가 발생했습니다\n" + ex.Message,
            Link = "https://launcher-docs.example/error_posts/E_E_01.html",
        };
    }
}
