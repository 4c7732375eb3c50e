/*
 * Turns a WebView2RuntimeNotFoundException into an error report with a fixed id, a Korean message
 * suggesting a reinstall, a help link and the exception's full text as the log; the context
 * argument is not used.
 */
using BelroNia.ErrorReporter;
using BelroNia.ErrorReporter.Abstractions;
using Microsoft.Web.WebView2.Core;

namespace BelroNia.UI.Wpf;

internal class WebView2RuntimeNotFoundExceptionReporter : ExceptionReporterBase<WebView2RuntimeNotFoundException>
{
    public override ErrorReport CreateExceptionReport(WebView2RuntimeNotFoundException ex, string context)
    {
        return new ErrorReport()
        {
            Id = "WebView2RuntimeNotFoundException",
            Message = "WebView2 런타임이 설치되지 않았습니다\n재설치를 시도해보세요",
            Link = @"https://launcher-docs.example/error_posts/E_A_01.html",

            ErrorObject = ex,
            ErrorLog = ex.ToString(),
        };
    }
}
