/*
 * Produces a report for an exception by asking its registered reporters in order, unwrapping
 * nested exceptions when none of them answers. Any object that is not an exception gets null.
 * ExceptionReporterBase<T> lets each reporter handle a single exception type by a type test.
 */
namespace BelroNia.ErrorReporter.Abstractions;

public class ExceptionReporter : IErrorReporter
{
    private readonly List<IErrorReporter> _reporters = new();
    
    public ExceptionReporter()
    {
    }
    
    public ExceptionReporter(IEnumerable<IErrorReporter> reporters)
    {
        _reporters.AddRange(reporters);
    }

    public ExceptionReporter AddExceptionReporter<T>(ExceptionReporterBase<T> reporter)
        where T : Exception
    {
        _reporters.Add(reporter);
        return this;
    }
    
    public ErrorReport? CreateErrorReport(object obj, string context)
    {
        ErrorReport? report = null;
        if (obj is Exception ex)
        {
            report = createErrorReport(ex, context);
        }

        return report;
    }

    private ErrorReport? createErrorReport(Exception ex, string context)
    {
        ErrorReport? report = null;
        // An AggregateException is never offered to the reporters itself. Its inner exceptions are
        // tried depth-first in order and the first report wins. For example, if the first inner
        // yields nothing and a reporter matches the second, the second's report is returned.
        if (ex is AggregateException aex)
        {
            foreach (var innerEx in aex.InnerExceptions)
            {
                report = createErrorReport(innerEx, context);
                if (report != null)
                    return report;
            }

            return null;
        }
        
        foreach (var reporter in _reporters)
        {
            report = reporter.CreateErrorReport(ex, context);
            if (report != null)
                return report;
        }
        
        // The InnerException is tried only when no reporter matched the outer exception, so a
        // wrapper type that has its own reporter hides its cause.
        if (ex.InnerException != null)
        {
            return createErrorReport(ex.InnerException, context);
        }

        return null;
    }
}

public abstract class ExceptionReporterBase<T> : IErrorReporter
{
    public abstract ErrorReport? CreateExceptionReport(T ex, string context);

    public ErrorReport? CreateErrorReport(object obj, string context)
    {
        // Objects that are not a T, including null, yield null, so this reporter can sit in a list
        // alongside reporters for other types.
        if (obj is T ex)
        {
            return CreateExceptionReport(ex, context);
        }

        return null;
    }
}
