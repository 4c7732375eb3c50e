namespace BelroNia;

public static class BelroNiaConstants
{
    // the launcher's own servers; a run (environment variables) or a test may point these at this machine
    public static string ErrorReportServer { get; set; } =
        Environment.GetEnvironmentVariable("BELRONIA_ERROR_REPORT_SERVER") ?? "https://launcher.example/api/errors";

    /// <summary>
    /// Same rule as ErrorReportServer: an unset variable falls back to the default address.
    /// </summary>
    public static string MetricServer { get; set; } =
        Environment.GetEnvironmentVariable("BELRONIA_METRIC_SERVER") ?? "https://launcher.example/api/metrics";
}
