namespace BelroNia;

public static class BelroNiaConstants
{
    // the launcher's own servers; a run or test may point these at this machine
    public static string ErrorReportServer { get; set; } = "https://launcher.example/api/errors";
    public static string MetricServer { get; set; } = "https://launcher.example/api/metrics";
}
