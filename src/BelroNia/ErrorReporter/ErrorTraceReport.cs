/*
 * Wraps an ErrorReport with a trace id, app name, version and timestamp to form the JSON body
 * posted to the error server.
 */
using System.Text.Json.Serialization;

namespace BelroNia.ErrorReporter;

public class ErrorTraceReport
{
    /// <summary>
    /// Error is set only here and has no setter, so a trace stays tied to the one report it was
    /// built for.
    /// </summary>
    public ErrorTraceReport(ErrorReport report)
    {
        Error = report;
    }
    
    [JsonPropertyName("traceId")]
    public string? TraceId { get; set; }
    
    [JsonPropertyName("appName")]
    public string? AppName { get; set; }
    
    [JsonPropertyName("appVersion")]
    public string? AppVersion { get; set; }
    
    [JsonPropertyName("time")]
    public DateTime Time { get; set; }

    [JsonPropertyName("clientId")]
    public string ClientId => "00000000-0000-0000-0000-000000000000";
    
    [JsonPropertyName("osname")]
    public string OSName => "unknown,unknown";

    [JsonPropertyName("error")]
    public ErrorReport Error { get; }
}
