/*
 * Replaces every occurrence of the USERPROFILE environment value in the report log with a fixed
 * token. The log is left untouched when either the log or the variable is empty.
 */
using System.Text;
using BelroNia.ErrorReporter.Abstractions;

namespace BelroNia.ErrorReporter.Processors;

public class ReportAnonymizationProcessor : IErrorReportProcessor
{
    public ErrorReport Process(ErrorReport report, object error, string context)
    {
        if (!string.IsNullOrEmpty(report.ErrorLog))
        {
            var sb = new StringBuilder(report.ErrorLog);
            var userProfile = Environment.GetEnvironmentVariable("USERPROFILE");
            if (!string.IsNullOrEmpty(userProfile))
            {
                // StringBuilder.Replace is ordinal and case-sensitive, so the same path written in
                // different letter case stays in the log.
                sb.Replace(userProfile, "<USERPROFILE>");
            }

            report.ErrorLog = sb.ToString();
        }

        return report;
    }
}
