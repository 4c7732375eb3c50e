/*
 * Switches the user's authentication handler setting to MsalCodeFlow whenever a report's Id starts
 * with WebView2, and passes the report through unchanged.
 */
using BelroNia.ErrorReporter.Abstractions;
using BelroNia.UserSettings;

namespace BelroNia.ErrorReporter.Processors;

public class LoginModeChanger : IErrorReportProcessor
{
    private readonly IUserSettingService _userSettingService;

    public LoginModeChanger(IUserSettingService userSettingService)
    {
        _userSettingService = userSettingService;
    }
    
    public ErrorReport Process(ErrorReport report, object error, string context)
    {
        // A null Id is treated as empty, so it never matches.
        if ((report.Id ?? "").StartsWith("WebView2"))
        {
            _userSettingService.Value.AuthenticationHandler = "MsalCodeFlow";
        }

        return report;
    }
}
