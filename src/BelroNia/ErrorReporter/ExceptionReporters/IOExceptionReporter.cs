/*
 * Classifies an IOException by the low 16 bits of its HResult and returns a report for a few known
 * codes. For any other code it returns null, so other reporters or the inner exception can be
 * tried.
 */
using BelroNia.ErrorReporter.Abstractions;

namespace BelroNia.ErrorReporter.ExceptionReporters;

public class IOExceptionReporter : ExceptionReporterBase<IOException>
{
    public override ErrorReport? CreateExceptionReport(IOException ex, string context)
    {
        ErrorReport? report = null;
        
        // The mask drops the severity and facility bits of the HRESULT and keeps only the code.
        // For example, 0x80070020 & 0xFFFF gives 0x20.
        var code = ex.HResult & 0x0000FFFF;
        
        // https://github.com/microsoft/WSL/issues/6982#issuecomment-1179426241
        if (code == 0x20)
        {
            report = new ErrorReport
            {
                Id = nameof(IOException) + "_used_by_another_process",
                Message = "마인크래프트가 이미 켜져있는 것 같습니다.\n마인크래프트를 끄고 다시 시도해 보세요.",
            };
        }
        
        // These are separate if statements rather than else-if, but the codes are distinct, so at
        // most one report is built.
        if (code == 0x70)
        {
            report = new ErrorReport
            {
                Id = nameof(IOException) + "_full_disk",
                Message = "용량이 부족합니다.",
            };
        }

        if (code is 0xE1 or 0xE2)
        {
            report = new ErrorReport
            {
                Id = nameof(IOException) + "_virus",
                Message = "백신 프로그램에서 실행을 차단하였습니다. 백신 설정이 필요합니다.",
                Link = "https://launcher-docs.example/error_posts/E_E_06.html",
            };
        }

        return report;
    }
}
