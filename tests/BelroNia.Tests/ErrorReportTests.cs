/*
 * Builds the error reporter chain by hand and checks how errors are named, how processors fill in
 * and anonymize a report, and when a report is shown to the user or posted to the test server's
 * /errors endpoint.
 */
using System.Net;
using BelroNia.ErrorReporter;
using BelroNia.ErrorReporter.Abstractions;
using BelroNia.ErrorReporter.ErrorReporters;
using BelroNia.ErrorReporter.ExceptionReporters;
using BelroNia.ErrorReporter.Processors;
using BelroNia.UI;
using BelroNia.UserSettings;
using CmlLib.Core.Auth.Microsoft;
using XboxAuthNet.OAuth;
using XboxAuthNet.XboxLive;

namespace BelroNia.Tests;

public class ErrorReportTests
{
    // the reporter chain that ErrorReportInitializer builds, less its WPF part
    internal static ErrorTraceService Initialize(TestLauncher launcher)
    {
        var windowManager = launcher.Get<IWindowManager>();
        var traceService = launcher.Get<ErrorTraceService>();
        traceService.Reporter = new CompositeErrorReporter()
            .AddExceptionReporters(exceptionReporter =>
            {
                exceptionReporter
                    .AddExceptionReporter<UnauthorizedAccessException>(new UnauthorizedAccessExceptionReporter())
                    .AddExceptionReporter<HttpRequestException>(new HttpRequestExceptionReporter())
                    .AddExceptionReporter<IOException>(new IOExceptionReporter())
                    .AddExceptionReporter<MicrosoftOAuthException>(new MicrosoftOAuthExceptionReporter())
                    .AddExceptionReporter<JEAuthException>(new MinecraftAuthExceptionReporter())
                    .AddExceptionReporter<XboxAuthException>(new XboxAuthExceptionReporter())
                    .AddExceptionReporter<System.ComponentModel.Win32Exception>(new Win32ExceptionReporter())
                    .AddExceptionReporter<XboxAuthNet.OAuth.CodeFlow.AuthCodeException>(new AuthCodeExceptionReporter());
            })
            .AddErrorReporter(new WebView2InstallErrorReporter())
            .AddErrorReporter(new MinecraftCrashLogReporter())
            .AddErrorReporter(new UnhandledErrorReporter())
            .AddReportPropertyProcessor()
            .AddSolutionProcessor(solution =>
            {
                solution.AddJavaKiller(windowManager)
                    .AddCrashLogSender(windowManager, traceService);
            })
            .AddProcessor(new LoginModeChanger(launcher.Get<IUserSettingService>()))
            .AddProcessor(new ReportAnonymizationProcessor());
        return traceService;
    }

    [Fact]
    public async Task ReportersNameEachError()
    {
        using var server = new TestServer();
        using var launcher = new TestLauncher(server);
        var trace = Initialize(launcher);

        // Reports silently (third argument true) and returns the id that the chain chose for the
        // error.
        async Task<string?> id(object error) => (await trace.Report(error, ErrorContexts.Patch, true)).Id;

        // For the same IOException type the HResult alone picks the id: used_by_another_process,
        // full_disk, or Exception_unknown when the code matches none.
        Assert.Equal("IOException_used_by_another_process", await id(new IOException("busy", unchecked((int)0x80070020))));
        Assert.Equal("IOException_full_disk", await id(new IOException("full", unchecked((int)0x80070070))));
        Assert.Equal("Exception_unknown", await id(new IOException("other")));
        // An HttpRequestException is found as an inner exception or inside an AggregateException,
        // even when it is not the first of several.
        Assert.Equal("HttpRequestException", await id(new InvalidOperationException("outer", new HttpRequestException("down"))));
        Assert.Equal("HttpRequestException", await id(new AggregateException(new Exception("a"), new HttpRequestException("b"))));
        // Xbox errors are named by error code first (8015DC09 gives noprofile), otherwise by HTTP
        // status, where 403 gives forbidden.
        Assert.Equal("XboxAuthException_noprofile", await id(new XboxAuthException("8015DC09", "no profile", null, 401)));
        Assert.Equal("XboxAuthException_forbidden", await id(new XboxAuthException("other", "denied", null, 403)));
        // The Java Edition error keeps its Error text, here NOT_FOUND, in the id.
        Assert.Equal("MinecraftAuthException_NOT_FOUND", await id(new JEAuthException("NOT_FOUND", "not owned")));
        Assert.Equal("MicrosoftOAuthException", await id(new MicrosoftOAuthException("invalid_grant", "expired", [70000])));
        // An error object that is not an exception falls through to Exception_unknown.
        Assert.Equal("Exception_unknown", await id("a string"));
    }

    [Fact]
    public async Task ProcessorsCompleteTheReport()
    {
        using var server = new TestServer();
        using var launcher = new TestLauncher(server);
        var trace = Initialize(launcher);
        var home = Path.Combine(Path.GetTempPath(), "user-home");
        // USERPROFILE is pointed at a temp folder so that the anonymizer can be checked on a path
        // inside the message.
        Environment.SetEnvironmentVariable("USERPROFILE", home);

        var report = await trace.Report(new IOException($"{home}{Path.DirectorySeparatorChar}x is busy", unchecked((int)0x80070020)), ErrorContexts.Launch, true);
        Assert.Equal(ErrorContexts.Launch, report.ErrorContext);
        // -2147024864 is 0x80070020 read as a signed int (2147942432 minus 4294967296), so the
        // HResult is written into the log in decimal.
        Assert.Contains("HResult: -2147024864", report.ErrorLog);
        Assert.Contains("<USERPROFILE>", report.ErrorLog);
        Assert.DoesNotContain(home, report.ErrorLog);

        // JavaKiller is offered; declined, it ends nothing
        var killer = Assert.Single(report.Solutions);
        // Assert.Single also proves that the killer is the only solution offered for a busy-file
        // error.
        await killer.Execute(report, CancellationToken.None);
        Assert.Empty(launcher.Window.Alerts);

        // a WebView2 failure switches the sign-in to the system browser
        await trace.Report(new FileNotFoundException("WebView2Loader.dll"), ErrorContexts.MicrosoftXboxLogin, true);
        Assert.Equal("MsalCodeFlow", launcher.Setting.AuthenticationHandler);
    }

    [Fact]
    public async Task ReportsAreSentOnlyWhenTheSettingAllows()
    {
        using var server = new TestServer();
        using var launcher = new TestLauncher(server);
        var trace = Initialize(launcher);
        var popups = 0;
        ErrorTraceReport? shown = null;
        // Counts each time a report is shown to the user and keeps the last one shown.
        trace.ErrorReported += (_, report) => { popups++; shown = report; };

        // With reporting off, the report is still shown but nothing is posted.
        launcher.Setting.ReportError = false;
        await trace.Report(new HttpRequestException("down", null, HttpStatusCode.BadGateway), ErrorContexts.Patch);
        Assert.Empty(server.Posted("/errors"));
        Assert.Equal(1, popups);

        launcher.Setting.ReportError = true;
        // A silent report is posted but not shown; only the crash report after it raises popups to
        // 2.
        await trace.Report(new HttpRequestException("down"), ErrorContexts.Patch, silent: true);
        await trace.Report(new GameCrashEvent("secret chat", 1, "main"), ErrorContexts.MinecraftCrash);
        var posted = server.Posted("/errors").ToList();
        Assert.Equal(2, posted.Count);
        Assert.Contains("\"id\":\"HttpRequestException\"", posted[0]);
        Assert.Contains("\"appName\":\"BelroNia\"", posted[0]);
        // The crash log is sent as "?", so the chat text in the crash event is not posted.
        Assert.Contains("\"log\":\"?\"", posted[1]);
        Assert.DoesNotContain("secret chat", posted[1]);
        // the crash report is sent under the trace id that the user is shown
        Assert.Contains($"\"traceId\":\"{shown!.TraceId}\"", posted[1]);
        Assert.Equal(2, popups);

        // an urgent report by type is shown
        await trace.Report(new HttpRequestException("down"), typeof(ErrorReportTests), urgent: true);
        // A type as the context together with urgent: true still shows the report, taking popups
        // to 3.
        Assert.Equal(3, popups);
    }
}
