/*
 * Offers to send a crash report: for reports built from a GameCrashEvent, it asks the user to
 * confirm, sends the report through the trace service, and shows the returned trace id. For any
 * other report it does nothing.
 */
using BelroNia.ErrorReporter.Abstractions;
using BelroNia.ErrorReporter.ErrorReporters;
using BelroNia.UI;

namespace BelroNia.ErrorReporter.Solutions;

public class CrashLogSender : IErrorSolution
{
    private readonly IWindowManager _windowManager;
    private readonly ErrorTraceService _errorTraceService;

    public CrashLogSender(IWindowManager windowManager, ErrorTraceService errorTraceService)
    {
        _windowManager = windowManager;
        _errorTraceService = errorTraceService;
    }

    public string Name => "로그 전송";

    public async ValueTask Execute(ErrorReport report, CancellationToken cancellationToken)
    {
        // ErrorObject holds a GameCrashEvent only when the crash reporter received one. A crash
        // passed as a bare log string leaves a string here, so nothing is sent.
        if (report.ErrorObject is GameCrashEvent)
        {
            var mainWindow = _windowManager.GetMainWindow();
            if (await mainWindow.ShowConfirm("크래시 로그를 서버에 전송할까요?\n로그에는 채팅 기록, PC 시스템 정보가 포함되어 있을 수 있습니다."))
            {
                var errorReport = await _errorTraceService.SendRawReport(report);
                await mainWindow.ShowAlert("전송 완료\n" + errorReport.TraceId);
            }
        }
    }
}
