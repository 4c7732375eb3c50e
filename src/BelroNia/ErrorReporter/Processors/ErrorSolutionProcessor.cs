/*
 * Attaches solutions to a report by Id prefix: every registered key that the report Id starts with
 * contributes its solution.
 */
using BelroNia.ErrorReporter.Abstractions;

namespace BelroNia.ErrorReporter.Processors;

public class ErrorSolutionProcessor : IErrorReportProcessor
{
    private readonly Dictionary<string, IErrorSolution> _solutions = new();

    public ErrorSolutionProcessor AddSolution(string id, IErrorSolution solution)
    {
        // Indexer assignment replaces an earlier solution registered under the same key instead of
        // throwing.
        _solutions[id] = solution;
        return this;
    }

    public ErrorReport Process(ErrorReport report, object error, string context)
    {
        // A null or empty Id leaves Solutions untouched; any other Id replaces it, even with an
        // empty list.
        if (!string.IsNullOrEmpty(report.Id))
        {
            var list = new List<IErrorSolution>();
            foreach (var pair in _solutions)
            {
                // For example, keys "XboxAuthException" and "XboxAuthException_child" both match
                // Id "XboxAuthException_child", and they are added in the dictionary's enumeration
                // order.
                if (report.Id.StartsWith(pair.Key))
                {
                    list.Add(pair.Value);
                }
            }

            report.Solutions = list;
        }
        
        return report;
    }
}
