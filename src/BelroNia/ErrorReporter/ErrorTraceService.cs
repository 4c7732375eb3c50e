/*
 * Logs an error, asks the replaceable Reporter to build an ErrorReport, and wraps that report in a
 * trace. If the user setting allows, it posts the trace to the error server while raising
 * ErrorReported for listeners. The send starts before the event fires and is awaited after it, so
 * handlers run while the upload is in flight. Minecraft crash reports are cut down to a
 * placeholder log before upload, but the event still gets the full trace under the same trace id.
 */
using System.Net.Http.Json;
using BelroNia.Configs;
using BelroNia.ErrorReporter.Abstractions;
using BelroNia.ErrorReporter.ErrorReporters;
using BelroNia.UserSettings;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace BelroNia.ErrorReporter;

public class ErrorTraceService
{
    private readonly IUserSettingService _userSettingService;
    private readonly IOptions<LauncherConfig> _launcherConfig;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<ErrorTraceService> _logger;
    
    /// <summary>
    /// Can be swapped after construction; each Report call uses whatever instance is set at that
    /// moment.
    /// </summary>
    public IErrorReporter Reporter { get; set; } = new UnhandledErrorReporter();
    
    public ErrorTraceService(IUserSettingService userSettingService,
        IOptions<LauncherConfig> launcherConfig,
        IHttpClientFactory httpClientFactory,
        ILogger<ErrorTraceService> logger)
    {
        _userSettingService = userSettingService;
        _launcherConfig = launcherConfig;
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }
    
    public event EventHandler<ErrorTraceReport>? ErrorReported;

    public ValueTask<ErrorReport> Report(object error, Type type, bool urgent = false)
    {
        // The flag is inverted: urgent true raises ErrorReported, while the default false makes
        // the call silent.
        return Report(error, type.Name, !urgent);
    }
    
    public async ValueTask<ErrorReport> Report(object error, string context, bool silent = false)
    {
        _logger.LogError("Error reported from {Context}, {Error}", context, error);
        
        var report = Reporter.CreateErrorReport(error, context);
        
        if (report != null)
        {
            var trace = createTraceReport(report);
            // With reporting turned off, send is an already completed task and nothing is posted,
            // though the event still fires.
            var send = checkSend() ? sendTraceReport(filterReport(trace)) : Task.CompletedTask;

            if (!silent)
            {
                ErrorReported?.Invoke(this, trace);
            }
        
            await send;
        }

        return report!;
    }

    private bool checkSend()
    {
        return _userSettingService.Value.ReportError;
    }
    
    private ErrorTraceReport filterReport(ErrorTraceReport report)
    {
        if (report.Error.ErrorContext == ErrorContexts.MinecraftCrash)
        {
            // Builds a fresh report that keeps only the Id and context and sets the log to "?".
            // The new trace then gets the original TraceId copied over, so the uploaded copy
            // matches the one handed to ErrorReported.
            var filtered = new ErrorReport()
            {
                Id = report.Error.Id,
                ErrorLog = "?",
                ErrorContext = ErrorContexts.MinecraftCrash
            };
            
            var filteredTrace = createTraceReport(filtered);
            filteredTrace.TraceId = report.TraceId;
            return filteredTrace;
        }

        return report;
    }
    
    private ErrorTraceReport createTraceReport(ErrorReport report) 
    {
        return new (report)
        {
            TraceId = Guid.NewGuid().ToString(),
            AppName = _launcherConfig.Value.LauncherName,
            AppVersion = _launcherConfig.Value.LauncherVersion,
            Time = DateTime.UtcNow
        };
    }
    
    /// <summary>
    /// Skips both the user setting and the crash filter, and posts the report as given under a
    /// fresh trace id.
    /// </summary>
    public async Task<ErrorTraceReport> SendRawReport(ErrorReport error)
    {
        var traceReport = createTraceReport(error);
        await sendTraceReport(traceReport);

        return traceReport;
    }
    
    private async Task sendTraceReport(ErrorTraceReport errorTraceReport)
    {
        // Every failure, including a non-success status raised by EnsureSuccessStatusCode, is
        // caught and logged, so callers never get an exception from sending.
        try
        {
            var client = _httpClientFactory.CreatePollyClient();
            var req = await client.PostAsync(BelroNiaConstants.ErrorReportServer,
                JsonContent.Create(errorTraceReport));
            req.EnsureSuccessStatusCode();
            
            _logger.LogInformation("Success to send {TraceId}, server respond {StatusCode}", errorTraceReport.TraceId, (int)req.StatusCode);
        }
        catch (HttpRequestException err)
        {
            _logger.LogError(err, "Error while sending ErrorTraceReport, server respond {StatusCode}", err.StatusCode);
        }
        catch (Exception err)
        {
            _logger.LogError(err, "Error while sending ErrorTraceReport");
        }
    }
}
