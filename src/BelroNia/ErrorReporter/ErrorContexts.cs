/*
 * Holds the fixed context strings that callers pass to ErrorTraceService.Report and that reach the
 * server as the report's errorContext field.
 */
namespace BelroNia.ErrorReporter;

public static class ErrorContexts
{
    public static readonly string Application = "application";
    public static readonly string MojangLogin = "login_mojang";
    public static readonly string MicrosoftXboxLogin = "login_xbox";
    public static readonly string Patch = "patch";
    public static readonly string Launch = "launch";
    public static readonly string UI = "ui";
    public static readonly string AuthYou = "authyou";
    public static readonly string ProcessInteractor = "processinteractor";
    public static readonly string Update = "update";
    public static readonly string MojangAPI = "api_mojang";
    public static readonly string ResetGame = "reset_game";
    /// <summary>
    /// ErrorTraceService.filterReport matches this value and swaps the log for a placeholder before
    /// upload.
    /// </summary>
    public static readonly string MinecraftCrash = "crash_minecraft";
}
