/*
 * Recognizes WebView2 runtime failures and returns a report with a default link, or null
 * otherwise. A FileNotFoundException counts only in the MicrosoftXboxLogin context. COM, bad-image
 * and DLL-not-found exceptions count in the Application or MicrosoftXboxLogin context, and only
 * when their stack trace passes through CoreWebView2Environment. Both Ids start with WebView2,
 * which LoginModeChanger matches by prefix.
 */
using System.IO;
using System.Runtime.InteropServices;
using BelroNia.ErrorReporter.Abstractions;

namespace BelroNia.ErrorReporter.ErrorReporters;

public class WebView2InstallErrorReporter : IErrorReporter
{
    public ErrorReport? CreateErrorReport(object obj, string context)
    {
        ErrorReport? report = null;
        if (context == ErrorContexts.MicrosoftXboxLogin && obj is FileNotFoundException)
        {
            report = new ErrorReport
            {
                Id = "WebView2InstallError_FileNotFoundException",
                Message = "WebView2 Runtime 재설치가 필요합니다",
            };
        }
        else if (obj is COMException or BadImageFormatException or DllNotFoundException)
        {
            if (context == ErrorContexts.Application || context == ErrorContexts.MicrosoftXboxLogin)
            {
                // Requiring the CoreWebView2Environment frame keeps other COM or DLL failures in
                // these contexts from producing this report.
                var st = (obj as Exception)?.StackTrace;
                if (st != null && st.Contains("Microsoft.Web.WebView2.Core.CoreWebView2Environment"))
                {
                    report = new ErrorReport
                    {
                        Id = "WebView2InstallError",
                        Message = "WebView2 Runtime 재설치가 필요합니다",
                    };
                }
            }
        }

        if (report == null)
            return null;
        
        // Neither branch sets a Link, so every report returned here gets this default.
        if (string.IsNullOrEmpty(report.Link))
        {
            report.Link = "https://launcher-docs.example/error_posts/E_A_01.html";
        }

        return report;
    }
}
