/*
 * Classifies a game crash by searching its log for known substrings and returns a report with an
 * Id, message and link for the first match, or a generic unknown report. It answers only in the
 * MinecraftCrash context, and in that context it always returns a report. The crash can arrive as
 * a GameCrashEvent or as a bare log string. The raw object, and a log prefixed with the exit code
 * and instance id, are attached to the report.
 */
using BelroNia.ErrorReporter.Abstractions;

namespace BelroNia.ErrorReporter.ErrorReporters;

/// <summary>
/// ToString returns only the log, so anything that stringifies the error object gets the crash log
/// text.
/// </summary>
public record GameCrashEvent(string Log, int ExitCode, string InstanceId)
{
    public override string ToString() => Log;
}

public class MinecraftCrashLogReporter : IErrorReporter
{
    private GameCrashEvent getCrashLog(object obj)
    {
        // A plain string becomes the log, with exit code 123456 and an empty instance id. Any
        // other object gets an empty log, which matches no pattern and ends in the unknown report.
        return obj switch
        {
            GameCrashEvent ev => ev,
            string log => new GameCrashEvent(log, 123456, ""),
            _ => new GameCrashEvent("", 123456, ""),
        };
    }

    public ErrorReport? CreateErrorReport(object obj, string context)
    {
        if (context != ErrorContexts.MinecraftCrash)
            return null;

        var crash = getCrashLog(obj);
        var log = crash.Log;
        var exitCode = crash.ExitCode;
        
        ErrorReport? report = null;
        // The checks run in this order and the first match wins. For example, a log containing
        // both "Picked up" and "java.lang.OutOfMemoryError" is reported as MinecraftCrashLog_04.
        if (log.Contains("Picked up"))
        {
            report = new ErrorReport
            {
                Id = "MinecraftCrashLog_04",
                Message = "게임 크래시 발견\n잘못된 시스템 환경변수",
                Link = "https://launcher-docs.example/error_posts/E_C_04.html",
            };
        }
        else if (log.Contains("java.lang.UnsatisfiedLinkError: no zip in java.library.path"))
        {
            report = new ErrorReport
            {
                Id = "MinecraftCrashLog_02",
                Message = "게임 크래시 발견\n윈도우 유니코드 지원 설정 변경 필요",
                Link = "https://launcher-docs.example/error_posts/E_C_02.html",
            };
        }
        else if (log.Contains("페이징 파일이 너무 작습니다") || log.ToLowerInvariant().Contains("dos error/errno=1455"))
        {
            report = new ErrorReport
            {
                Id = "MinecraftCrashLog_03",
                Message = "게임 크래시 발견\n메모리 용량 부족",
                Link = "https://launcher-docs.example/error_posts/E_C_03.html",
            };
        }
        else if (log.Contains("java.lang.OutOfMemoryError"))
        {
            report = new ErrorReport
            {
                Id = "MinecraftCrashLog_03",
                Message = "게임 크래시 발견\n메모리 용량 부족",
                Link = "https://launcher-docs.example/error_posts/E_C_03.html",
            };
        }
        else if (log.Contains("Can't keep up!"))
        {
            report = new ErrorReport
            {
                Id = "MinecraftCrashLog_05",
                Message = "게임 크래시 발견\n과부화",
            };
        }
        else if (log.Contains("A fatal error has been detected by the Java Runtime Environment") &&
                 log.Contains("EXCEPTION_ACCESS_VIOLATION"))
        {
            report = new ErrorReport
            {
                Id = "MinecraftCrashLog_06",
                Message = "게임 크래시 발견\nEXCEPTION_ACCESS_VIOLATION",
                Link = "https://launcher-docs.example/error_posts/E_C_05.html",
            };
        }
        else if (log.Contains("Could not find or load main class") || 
                 log.Contains("Unrecognized option"))
        {
            report = new ErrorReport
            {
                Id = "MinecraftCrashLog_07",
                Message = "게임 크래시 발견\n잘못된 JVM 인수",
                Link = "https://launcher-docs.example/error_posts/E_C_07.html",
            };
        }

        report ??= new ErrorReport
        {
            Id = "MinecraftCrashLog_unknown",
            Message = "게임 크래시 발견\n알 수 없는 이유",
            Link = "https://launcher-docs.example/error_posts/E_C_01.html",
        };

        // Every report here is newly built with these fields unset, so both assignments always
        // take effect.
        report.ErrorObject ??= obj;
        report.ErrorLog ??= $"ExitCode: {exitCode}\nInstance: {crash.InstanceId}\n\n{log}";

        return report;
    }
}
