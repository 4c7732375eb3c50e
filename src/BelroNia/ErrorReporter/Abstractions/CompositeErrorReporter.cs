/*
 * Turns an error object and a context string into one ErrorReport in two stages. First, the
 * registered reporters are asked in order until one returns a report. Then every registered
 * processor runs on that report in order, each receiving the previous one's result. The Add
 * methods return the instance so registrations can be chained, and registration order is
 * evaluation order.
 */
namespace BelroNia.ErrorReporter.Abstractions;

public class CompositeErrorReporter : IErrorReporter
{
    private readonly List<IErrorReporter> _reporters = new();
    private readonly List<IErrorReportProcessor> _processors = new();

    public CompositeErrorReporter AddErrorReporter(IErrorReporter reporter)
    {
        _reporters.Add(reporter);
        return this;
    }

    public CompositeErrorReporter AddProcessor(IErrorReportProcessor processor)
    {
        _processors.Add(processor);
        return this;
    }

    public CompositeErrorReporter AddProcessor(Func<ErrorReport, object, string, ErrorReport> processor)
    {
        _processors.Add(new ErrorReportProcessor(processor));
        return this;
    }

    public ErrorReport? CreateErrorReport(object obj, string context)
    {
        var report = createReport(obj, context);
        // When no reporter recognizes the error, the processors are skipped and the caller gets
        // null.
        if (report == null)
            return null;

        report = process(report, obj, context);
        return report;
    }

    private ErrorReport? createReport(object obj, string context)
    {
        // Select is lazy, so reporters after the first non-null result are never called.
        return _reporters.Select(reporter => reporter.CreateErrorReport(obj, context))
            .FirstOrDefault(report => report != null);
    }

    private ErrorReport? process(ErrorReport report, object obj, string context)
    {
        foreach (var processor in _processors)
        {
            report = processor.Process(report, obj, context);
        }

        return report;
    }
}
