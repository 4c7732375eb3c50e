/*
 * Runs the WPF launcher's startup and shutdown on top of LauncherHostService. InitializeLauncher
 * performs the base checks and initializes error reporting. It then configures the app's
 * LauncherWindow, makes it the main window, loads the start page named in the config and starts
 * the update check. StopAsync moves the base shutdown onto the UI dispatcher.
 */
using BelroNia.Configs;
using BelroNia.ErrorReporter;
using BelroNia.UI.Wpf.Windows;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Windows;

namespace BelroNia.UI.Wpf;

internal class WpfLauncherHostService : LauncherHostService
{
    private readonly IWindowManager _windowManager;
    private readonly ViewLocator _viewLocator;
    private readonly IOptions<LauncherConfig> _config;
    private readonly WpfUpdaterService _updaterService;
    private readonly ErrorReportInitializer _errorReportInitializer;

    public WpfLauncherHostService(
        IOptions<LauncherConfig> config,
        IWindowManager windowManager,
        ILogger<LauncherHostService> logger,
        ViewLocator viewLocator,
        ErrorTraceService errorTraceService,
        WpfUpdaterService updater, 
        ErrorReportInitializer errorReportInitializer)
        : base(config, windowManager, logger)
    {
        _windowManager = windowManager;
        _viewLocator = viewLocator;
        _config = config;
        _updaterService = updater;
        _errorReportInitializer = errorReportInitializer;
    }
    protected override Task InitializeLauncher(CancellationToken cancellationToken)
    {
        if (CheckAppMutexEnabled())
        {
            SetMutex();
        }
        WarnUnsupportedOS();
        WarnInsufficientRam();

        _errorReportInitializer.Initialize();
        
        // App.Current.LauncherWindow must already exist at this point; if it does not, startup
        // fails with an InvalidOperationException.
        var loadingWindow = App.Current.LauncherWindow ?? throw new InvalidOperationException("LauncherWindow is null");

        loadingWindow.Title = _config.Value.LauncherName;
        loadingWindow.AppVersion = _config.Value.LauncherVersion;
        loadingWindow.Show();
        // Registering the window as main adds it to the manager's list, and the application stops
        // when the last window in that list closes.
        _windowManager.SwitchMainWindow(loadingWindow);
        // StartPage selects a page by class name. "SimpleLauncherPage" and "OverlayLauncherPage"
        // pick those pages, and any other value, including null, falls back to the default
        // launcher page.
        loadingWindow.SetPage(_config.Value.StartPage switch
        {
            nameof(Pages.SimpleLauncherPage) => _viewLocator.CreateSimpleLauncherPage(),
            nameof(Pages.OverlayLauncherPage) => _viewLocator.CreateOverlayLauncherPage(),
            _ => _viewLocator.CreateLauncherPage()
        });
        loadingWindow.ClearLoading();

        _updaterService.StartUpdater();

        return Task.CompletedTask;
    }
    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        // InvokeAsync with an async lambda yields an operation whose result is the lambda's Task.
        // The first await gets that Task after the lambda has run on the UI thread, and the second
        // waits for base StopAsync to finish.
        await await Application.Current.Dispatcher.InvokeAsync(async () =>
        {
            await base.StopAsync(cancellationToken);
        });
    }
}
