/*
 * Fluent helpers that build exception reporters and processors, hand them to a caller-supplied
 * builder for setup, and add them to a CompositeErrorReporter. The solution helpers register
 * JavaKiller and CrashLogSender under fixed keys on an ErrorSolutionProcessor.
 */
using BelroNia.ErrorReporter.Abstractions;
using BelroNia.ErrorReporter.Processors;
using BelroNia.ErrorReporter.Solutions;
using BelroNia.UI;

namespace BelroNia.ErrorReporter;

public static class Extensions
{
    public static CompositeErrorReporter AddExceptionReporters(this CompositeErrorReporter @this, Action<ExceptionReporter> builder)
    {
        var reporter = new ExceptionReporter();
        // The builder runs before the reporter is added, so its configuration is complete by the
        // time the composite holds it.
        builder(reporter);
        return @this.AddErrorReporter(reporter);
    }
    
    public static CompositeErrorReporter AddReportPropertyProcessor(this CompositeErrorReporter compositeReporter)
    {
        return compositeReporter.AddProcessor(new ErrorReportPropertyProcessor());
    }
    
    public static CompositeErrorReporter AddSolutionProcessor(this CompositeErrorReporter compositeReporter, Action<ErrorSolutionProcessor> builder)
    {
        var processor = new ErrorSolutionProcessor();
        builder(processor);
        
        return compositeReporter.AddProcessor(processor);
    }
    
    public static ErrorSolutionProcessor AddJavaKiller(this ErrorSolutionProcessor processor, 
        IWindowManager windowManager)
    {
        // Each solution helper returns the same processor, so calls can be chained inside an
        // AddSolutionProcessor builder.
        processor.AddSolution("IOException_used_by_another_process", new JavaKiller(windowManager));

        return processor;
    }
    
    public static ErrorSolutionProcessor AddCrashLogSender(this ErrorSolutionProcessor @this,
        IWindowManager windowManager, ErrorTraceService traceService)
    {
        @this.AddSolution("MinecraftCrashLog", new CrashLogSender(windowManager, traceService));

        return @this;
    }
}
