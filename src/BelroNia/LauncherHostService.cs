/*
 * Base class for the hosted service that starts the launcher. StartAsync hands control to the
 * subclass's InitializeLauncher. That method can call the protected helpers to enforce a single
 * running copy and to warn about an old OS or low memory. The mutex taken by SetMutex is kept in a
 * field until StopAsync releases it.
 */
using BelroNia.Configs;
using BelroNia.UI;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace BelroNia;

public abstract class LauncherHostService : IHostedService
{
    private readonly IOptions<LauncherConfig> _config;
    private readonly IWindowManager _windowManager;
    private readonly ILogger<LauncherHostService> _logger;
    /// <summary>
    /// Set only when SetMutex created a new named mutex; it stays null when the mutex is off or was
    /// never taken.
    /// </summary>
    private Mutex? _mutex;

    protected LauncherHostService(IOptions<LauncherConfig> config, IWindowManager windowManager,
        ILogger<LauncherHostService> logger)
    {
        _config = config;
        _windowManager = windowManager;
        _logger = logger;
    }

    protected abstract Task InitializeLauncher(CancellationToken cancellationToken);

    public Task StartAsync(CancellationToken cancellationToken)
    {
        return InitializeLauncher(cancellationToken);
    }

    public virtual Task StopAsync(CancellationToken cancellationToken)
    {
        // The null-conditional calls make StopAsync a no-op when no mutex was taken, and clearing
        // the field stops a second call from releasing again.
        _mutex?.ReleaseMutex();
        _mutex?.Dispose();
        _mutex = null;
        return Task.CompletedTask;
    }

    protected bool CheckAppMutexEnabled()
    {
        return _config.Value.UseAppMutex;
    }

    protected void SetMutex()
    {
        // Requests initial ownership of a mutex named after the launcher. Launchers with different
        // names therefore do not block each other; createdNew is false when another process
        // already created this name.
        var mutex = new Mutex(true, "BelroNia_" + _config.Value.LauncherName, out var createdNew);
        if (!createdNew)
        {
            // Closes this handle to the existing mutex before failing start-up with a message the
            // caller can show.
            mutex.Dispose();
            throw new LauncherInitializationException("런처가 이미 실행 중입니다.");
        }

        _mutex = mutex;
    }

    protected void WarnUnsupportedOS()
    {
        // Also false on any non-Windows system, so the warning appears there too.
        if (!OperatingSystem.IsWindowsVersionAtLeast(10))
        {
            _logger.LogWarning("Unsupported OS: {OS}", Environment.OSVersion);
            // The alert is not awaited, so start-up continues while it is shown.
            _ = _windowManager.GetMainWindow().ShowAlert("지원하지 않는 운영체제입니다.\nWindows 10 이상에서 실행해 주세요.");
        }
    }

    protected void WarnInsufficientRam()
    {
        var totalBytes = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
        // The limit is 4 GiB, which is 4,294,967,296 bytes. The value is the memory available to
        // the GC, so an 8 GiB machine passes while a 3 GiB limit warns.
        if (totalBytes < 4L * 1024 * 1024 * 1024)
        {
            _logger.LogWarning("Insufficient RAM: {TotalBytes}", totalBytes);
            _ = _windowManager.GetMainWindow().ShowAlert("메모리가 부족합니다.\n게임이 원활하게 실행되지 않을 수 있습니다.");
        }
    }
}
