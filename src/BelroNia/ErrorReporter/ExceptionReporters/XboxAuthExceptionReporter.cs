/*
 * Maps an XboxAuthException to a report chosen first by its Error code and then by HTTP status,
 * with a generic fallback, so it always returns a report. Afterwards the exception, a log of
 * Error, ErrorMessage and Redirect, and the Redirect as link are filled in wherever they are still
 * empty.
 */
using BelroNia.ErrorReporter.Abstractions;
using XboxAuthNet.XboxLive;

namespace BelroNia.ErrorReporter.ExceptionReporters;

public class XboxAuthExceptionReporter : ExceptionReporterBase<XboxAuthException>
{
    public override ErrorReport? CreateExceptionReport(XboxAuthException ex, string context)
    {
        ErrorReport? report = null;

        // Trimming and lowercasing make the match ignore padding and case; for example, " 8015DC0B
        // " becomes "8015dc0b". A null Error gives a null code, which matches none of the strings
        // and leads on to the status check.
        var code = ex.Error?.Trim()?.ToLowerInvariant();
        
        if (code == "8015dc09")
        {
            report = new ErrorReport
            {
                Id = nameof(XboxAuthException) + "_noprofile",
                Message = "엑스박스 계정이 없습니다\n" + "게임을 구매한 계정이 맞는지 한번 확인해주세요",
                Link = "https://launcher-docs.example/error_posts/E_B_03.html",
            };
        }
        else if (code == "8015dc0b")
        {
            report = new ErrorReport
            {
                Id = nameof(XboxAuthException) + "_countryban",
                Message = "로그인 할 수 없는 국가의 계정입니다",
            };
        }
        else if (code is "8015dc0c" or "8015dc0d")
        {
            report = new ErrorReport
            {
                Id = nameof(XboxAuthException) + "_child",
                Message = "나이를 확인할 수 없습니다\n나이인증이 필요합니다",
                Link = "https://launcher-docs.example/error_posts/E_B_04.html",
            };
        }
        else if (code == "8015dc0e")
        {
            report = new ErrorReport
            {
                Id = nameof(XboxAuthException) + "_familychild",
                Message = "성인 보호자의 관리가 필요한 계정입니다\n보호자가 이 계정을 가족으로 등록해야 합니다",
                Link = "https://launcher-docs.example/error_posts/E_B_05.html",
            };
        }
        else if (ex.StatusCode == 403)
        {
            report = new ErrorReport
            {
                Id = nameof(XboxAuthException) + "_forbidden",
                Message = "엑스박스 사이트에서 계정 보안 설정을 확인해 주세요",
            };
        }

        report ??= new ErrorReport
        {
            Id = nameof(XboxAuthException) + "_unknown",
            Message = "엑스박스 로그인 과정에서 문제가 발생했습니다",
        };

        report.ErrorObject ??= ex;

        if (string.IsNullOrEmpty(report.ErrorLog))
        {
            report.ErrorLog =
                $"Error: {ex.Error}\n" +
                $"ErrorMessage: {ex.ErrorMessage}\n" +
                $"Redirect: {ex.Redirect}\n" + ex.ToString();
        }

        // Reports whose branch set no link, including the fallback, take the exception's Redirect
        // value.
        if (string.IsNullOrEmpty(report.Link))
        {
            report.Link = ex.Redirect;
        }

        return report;
    }
}
