/*
 * Builds the error-reporting pipeline and attaches it to the shared ErrorTraceService. It then
 * subscribes to ErrorReported so each reported error is shown as a dialog over the main window on
 * the UI thread. Reports reach this pipeline and the dialog only after Initialize has run.
 */
using BelroNia.ErrorReporter;
using BelroNia.ErrorReporter.Abstractions;
using BelroNia.ErrorReporter.ErrorReporters;
using BelroNia.ErrorReporter.ExceptionReporters;
using BelroNia.ErrorReporter.Processors;
using BelroNia.UI.Wpf.Dialogs;
using BelroNia.UserSettings;
using System.IO;
using System.Net.Http;
using System.Windows;
using CmlLib.Core.Auth.Microsoft;
using Microsoft.Web.WebView2.Core;
using XboxAuthNet.OAuth;
using XboxAuthNet.OAuth.CodeFlow;
using XboxAuthNet.XboxLive;

namespace BelroNia.UI.Wpf;

/// <summary>
/// Call Initialize once: each call adds another ErrorReported handler to the singleton service, and
/// a second handler would show a second dialog for the same report.
/// </summary>
public class ErrorReportInitializer
{
    private readonly ErrorTraceService _errorTraceService;
    private readonly ViewLocator _viewLocator;
    private readonly IWindowManager _windowManager;
    private readonly IUserSettingService _settingService;

    public ErrorReportInitializer(ErrorTraceService errorTraceService,
        ViewLocator viewLocator, IWindowManager windowManager, 
        IUserSettingService settingService)
    {
        _errorTraceService = errorTraceService;
        _viewLocator = viewLocator;
        _windowManager = windowManager;
        _settingService = settingService;
    }

    public void Initialize()
    {
        // Each AddExceptionReporter pairs an exception type with its reporter; the general error
        // reporters, the property processor, the solution processors and the other processors are
        // then added in this order.
        var reporter = new CompositeErrorReporter()
            .AddExceptionReporters(exceptionReporter =>
            {
                exceptionReporter
                    .AddExceptionReporter<UnauthorizedAccessException>(new UnauthorizedAccessExceptionReporter())
                    .AddExceptionReporter<HttpRequestException>(new HttpRequestExceptionReporter())
                    .AddExceptionReporter<IOException>(new IOExceptionReporter())
                    .AddExceptionReporter<MicrosoftOAuthException>(new MicrosoftOAuthExceptionReporter())
                    .AddExceptionReporter<JEAuthException>(new MinecraftAuthExceptionReporter())
                    .AddExceptionReporter<XboxAuthException>(new XboxAuthExceptionReporter())
                    .AddExceptionReporter<WebView2RuntimeNotFoundException>(new WebView2RuntimeNotFoundExceptionReporter())
                    .AddExceptionReporter<System.ComponentModel.Win32Exception>(new Win32ExceptionReporter())
                    .AddExceptionReporter<AuthCodeException>(new AuthCodeExceptionReporter());
            })
            .AddErrorReporter(new WebView2InstallErrorReporter())
            .AddErrorReporter(new MinecraftCrashLogReporter())
            .AddErrorReporter(new UnhandledErrorReporter())
            .AddReportPropertyProcessor()
            .AddSolutionProcessor(solution =>
            {
                // The solutions get the window manager so they can show UI; the crash log sender
                // also gets the trace service.
                solution.AddJavaKiller(_windowManager)
                    .AddCrashLogSender(_windowManager, _errorTraceService);
            })
            .AddProcessor(new LoginModeChanger(_settingService))
            .AddProcessor(new ReportAnonymizationProcessor());

        // Assigning Reporter replaces any pipeline set earlier on the shared singleton.
        _errorTraceService.Reporter = reporter;
        _errorTraceService.ErrorReported += (sender, report) =>
        {
            // ErrorReported may be raised off the UI thread, so the dialog is created and shown
            // through the dispatcher; Invoke waits until that delegate has returned.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var dialog = _viewLocator.CreateErrorReportDialog(report);
                _windowManager.GetMainWindow().ShowDialog(dialog);
            });
        };
    }
}
