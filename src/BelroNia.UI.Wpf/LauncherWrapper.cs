/*
 * Runs one game instance from start to finish. It patches the instance's files, starts the game
 * process with its output captured, then watches the first 20 seconds to tell a crash from a
 * successful start. LauncherWrapperFactory resolves the patch, launch and metric services and
 * builds one wrapper per instance. Callers set the progress reporters and subscribe to GameCrashed
 * or GameStarted before calling Start. If patching or launching throws, or the game exits early
 * with a non-zero code, the stored patch version is set to an empty string.
 */
using BelroNia.ErrorReporter.ErrorReporters;
using BelroNia.Game.Instance;
using BelroNia.Game.Launcher;
using BelroNia.Game.Patch;
using BelroNia.Game.ProcessManager;
using BelroNia.Services;
using FishSyncClient.Progress;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace BelroNia.UI.Wpf;

public class LauncherWrapperFactory
{
    private readonly IServiceProvider _serviceProvider;

    public LauncherWrapperFactory(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public LauncherWrapper Create(GameInstance instance)
    {
        using var scope = _serviceProvider.CreateScope();
        var sp = scope.ServiceProvider;

        return new LauncherWrapper(
            instance,
            sp.GetRequiredService<PatchVersionService>(),
            sp.GetRequiredService<GameLauncherService>(),
            sp.GetRequiredService<GamePatcherService>(),
            sp.GetRequiredService<MetricSender>(),
            sp.GetRequiredService<ILoggerFactory>()
        );
    }
}

public class LauncherWrapper
{
    private readonly GameInstance _instance;
    private readonly PatchVersionService _patchVersionService;
    private readonly GameLauncherService _launcherService;
    private readonly GamePatcherService _patcherService;
    private readonly MetricSender _metricSender;
    private readonly ILoggerFactory _loggerFactory;
    /// <summary>
    /// Guards sendLaunchResult so a wrapper sends at most one launch metric.
    /// </summary>
    private bool _launchResultSent = false;

    public LauncherWrapper(
        GameInstance instance,
        PatchVersionService patchVersionService,
        GameLauncherService launcherService,
        GamePatcherService patcherService,
        MetricSender metricSender, 
        ILoggerFactory loggerFactory)
    {
        _instance = instance;
        _patchVersionService = patchVersionService;
        _launcherService = launcherService;
        _patcherService = patcherService;
        _metricSender = metricSender;
        _loggerFactory = loggerFactory;
    }

    /// <summary>
    /// Optional; each Report call on a progress reporter is skipped when it is null.
    /// </summary>
    public IProgress<PatchEventArgs>? MessageProgress { get; set; }

    public IProgress<ByteProgress>? ByteProgress { get; set; }

    public async Task Start()
    {
        try
        {
            var launcher = _launcherService.GetRequiredLauncher(_instance.LauncherType);
            // CancellationToken.None means a patch, once started, cannot be cancelled from here.
            await _patcherService.Patch(_instance.Id, _instance.Patchers, MessageProgress, 
                ByteProgress, CancellationToken.None);

            // Both progress bars are set to complete (1 of 1) once patching has finished.
            MessageProgress?.Report(new("게임 실행 중", 1, 1));
            ByteProgress?.Report(new(1, 1));
            var game = await launcher.CreateProcess(_instance.Id);

            // The storage keeps the game output so it can be attached to a crash event, while the
            // logger forwards the same output to the app log.
            var outputLogger = new ProcessOutputStorage();
            game.AddProcessInteractor(outputLogger);
            game.AddProcessInteractor(new ProcessOutputLogger(_loggerFactory.CreateLogger<ProcessOutputLogger>()));

            game.Start();

            MessageProgress?.Report(new("잠시 후 게임이 실행됩니다", 1, 1));

            // Waits for whichever comes first, process exit or 20 seconds; if the delay wins, the
            // game keeps running.
            var task = game.Process.WaitForExitAsync();
            var delayTask = Task.Delay(20000);
            await Task.WhenAny(task, delayTask);

            // A process still running after 20 seconds, or one that exited with code 0, counts as
            // a successful start. For example, exit code 1 at 5 seconds sends a failure and raises
            // GameCrashed, while a process still alive at 20 seconds raises GameStarted.
            if (game.Process.HasExited)
            {
                if (game.Process.ExitCode != 0)
                {
                    sendLaunchResult(false);
                    // The stored patch version is set to an empty string after a run that failed.
                    await _patchVersionService.UpdateVersion(_instance.Id, "");

                    var text = outputLogger.GetLogs();
                    GameCrashed?.Invoke(this, 
                        new(text, game.Process.ExitCode, game.InstanceId));
                    return;
                }
            }

            sendLaunchResult(true);
            GameStarted?.Invoke(this, EventArgs.Empty);
        }
        catch
        {
            // Any exception from patching or launching also clears the stored version and is then
            // rethrown to the caller.
            await _patchVersionService.UpdateVersion(_instance.Id, "");
            throw;
        }
    }

    /// <summary>
    /// The flag is set before the await, so a second call made while the first send is still
    /// running returns early as well.
    /// </summary>
    private async Task sendLaunchResult(bool result)
    {
        if (_launchResultSent)
            return;
        _launchResultSent = true;

        await _metricSender.SendLaunchResult(_instance.Id, result);
    }

    /// <summary>
    /// Carries the captured output, the exit code and the instance id.
    /// </summary>
    public event EventHandler<GameCrashEvent>? GameCrashed;
    public event EventHandler? GameStarted;
}
