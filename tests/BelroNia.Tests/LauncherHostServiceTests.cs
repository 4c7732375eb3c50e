/*
 * Checks the single-instance guard in LauncherHostService. A subclass replaces InitializeLauncher
 * with only the mutex step, so StartAsync does nothing else. A second host started while the first
 * holds the mutex fails with LauncherInitializationException, and once the first stops, a third
 * host can start and stop.
 */
using BelroNia.Configs;
using BelroNia.UI;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace BelroNia.Tests;

public class LauncherHostServiceTests
{
    private class HostService(IOptions<LauncherConfig> config, IWindowManager windowManager, ILogger<LauncherHostService> logger)
        : LauncherHostService(config, windowManager, logger)
    {
        protected override Task InitializeLauncher(CancellationToken cancellationToken)
        {
            // The mutex is taken only when CheckAppMutexEnabled returns true.
            if (CheckAppMutexEnabled())
                SetMutex();
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task SecondLauncherIsRefusedWhileTheMutexIsHeld()
    {
        using var server = new TestServer();
        using var launcher = new TestLauncher(server);
        HostService create() => new(launcher.Get<IOptions<LauncherConfig>>(), launcher.Get<IWindowManager>(),
            launcher.Get<ILogger<LauncherHostService>>());

        var first = create();
        await first.StartAsync(CancellationToken.None);
        await Assert.ThrowsAsync<LauncherInitializationException>(() => create().StartAsync(CancellationToken.None));

        await first.StopAsync(CancellationToken.None);
        var third = create();
        await third.StartAsync(CancellationToken.None);
        await third.StopAsync(CancellationToken.None);
    }
}
