/*
 * Adapts a delegate taking the report, original error and context to the processor interface, so a
 * lambda can be registered as a processor.
 */
namespace BelroNia.ErrorReporter.Abstractions;

public class ErrorReportProcessor : IErrorReportProcessor
{
    private readonly Func<ErrorReport, object, string, ErrorReport> _processor;

    public ErrorReportProcessor(Func<ErrorReport, object, string, ErrorReport> processor)
    {
        _processor = processor;
    }
    
    public ErrorReport Process(ErrorReport report, object error, string context)
    {
        return _processor.Invoke(report, error, context);
    }
}
