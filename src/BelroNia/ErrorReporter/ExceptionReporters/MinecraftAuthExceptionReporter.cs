/*
 * Maps a JEAuthException to a report by testing its message and then its Error field, falling back
 * to an unknown report, so it always returns one. The log lists Error, ErrorMessage and ErrorType,
 * taking each from the exception or, when that is null, from an inner JEAuthException, followed by
 * the exception text.
 */
using BelroNia.ErrorReporter.Abstractions;
using CmlLib.Core.Auth.Microsoft;

namespace BelroNia.ErrorReporter.ExceptionReporters;

public class MinecraftAuthExceptionReporter : ExceptionReporterBase<JEAuthException>
{
    public override ErrorReport CreateExceptionReport(JEAuthException ex, string context)
    {
        // This is null when the inner exception is absent or of another type; fields missing on
        // both then print as empty.
        var innerEx = ex.InnerException as JEAuthException;

        ErrorReport? report = null;
        // Three distinct Ids share one message. The first matching test wins, and both message
        // tests are checked before the Error field.
        if (ex.Message.Contains("mojang_nogame"))
        {
            report = new ErrorReport
            {
                Id = "MinecraftAuthException_nogame",
                Message = "게임을 구매하지 않은 계정으로 로그인을 시도했습니다\n게임을 구매한 계정이 맞는지 다시 한번 확인해 주세요",
                Link = "",
            };
        }
        else if (ex.Message.Contains("mojang_noprofile"))
        {
            report = new ErrorReport
            {
                Id = "MinecraftAuthException_noprofile",
                Message = "게임을 구매하지 않은 계정으로 로그인을 시도했습니다\n게임을 구매한 계정이 맞는지 다시 한번 확인해 주세요",
                Link = "",
            };
        }
        else if (ex.Error == "NOT_FOUND")
        {
            report = new ErrorReport
            {
                Id = "MinecraftAuthException_NOT_FOUND",
                Message = "게임을 구매하지 않은 계정으로 로그인을 시도했습니다\n게임을 구매한 계정이 맞는지 다시 한번 확인해 주세요",
                Link = "",
            };
        }

        report ??= new ErrorReport
        {
            Id = "MinecraftAuthException_unknown",
            Message = "마인크래프트 로그인 도중 오류가 발생했습니다",
            Link = "",
        };

        report.ErrorObject ??= ex;

        report.ErrorLog ??= $"Error: {ex.Error ?? innerEx?.Error}\n" +
                            $"ErrorMessage: {ex.ErrorMessage ?? innerEx?.ErrorMessage}\n" +
                            $"ErrorType: {ex.ErrorType ?? innerEx?.ErrorType}\n" + ex;

        return report;
    }
}
