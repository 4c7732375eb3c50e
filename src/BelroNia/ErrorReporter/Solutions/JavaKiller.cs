/*
 * After the user confirms, kills all Java processes through JavaProcessUtils. It then shows one
 * line per process with its id and either "Killed" or the error type and message.
 */
using System.Text;
using BelroNia.ErrorReporter.Abstractions;
using BelroNia.UI;
using BelroNia.Utils;

namespace BelroNia.ErrorReporter.Solutions;

public class JavaKiller : IErrorSolution
{
    private readonly IWindowManager _windowManager;

    public JavaKiller(IWindowManager windowManager)
    {
        _windowManager = windowManager;
    }

    public string Name => "강제종료";

    public async ValueTask Execute(ErrorReport report, CancellationToken cancellationToken)
    {
        var mainWindow = _windowManager.GetMainWindow();
        var isConfirm = await mainWindow.ShowConfirm(
            "현재 실행중인 모든 마인크래프트와 자바 프로그램이 강제 종료됩니다.\n\n계속할까요?");

        // Declining returns before any process is touched.
        if (!isConfirm)
            return;

        var results = JavaProcessUtils.KillAllJava();
        var sb = new StringBuilder();
        sb.AppendLine("완료. 런처를 다시 실행하세요.");
        foreach (var result in results)
        {
            sb.Append(result.Process.Id);
            sb.Append(" : ");
            if (result.IsSuccess)
            {
                sb.AppendLine("Killed");
            }
            else
            {
                // A failed result with a null Error prints only the separator comma after the id.
                sb.Append(result.Error?.GetType().Name);
                sb.Append(',');
                sb.AppendLine(result.Error?.Message);
            }
        }

        await mainWindow.ShowAlert(sb.ToString());
    }
}
