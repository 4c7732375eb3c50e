/*
 * Checks for a newer launcher version and, when one exists, runs the update through an
 * UpdaterWindow. StartUpdater asks ILauncherUpdater for the latest version, shows the window and
 * waits for its UpdateRequested event. The handler then makes the updater the main window, closes
 * the other windows, downloads with progress shown on the window, and closes the window when done.
 * Closing the window at any time cancels the update token.
 */
using BelroNia.Configs;
using BelroNia.ErrorReporter;
using BelroNia.UI.Wpf.Windows;
using BelroNia.Updater;
using FishSyncClient.Progress;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace BelroNia.UI.Wpf;

public class WpfUpdaterService
{
    private readonly ILauncherUpdater _launcherUpdater;
    private readonly IOptions<LauncherConfig> _options;
    private readonly ILogger<WpfUpdaterService> _logger;
    private readonly ErrorTraceService _errorService;
    private readonly IWindowManager _windowManager;

    public WpfUpdaterService(ILauncherUpdater launcherUpdater, IOptions<LauncherConfig> options, ILogger<WpfUpdaterService> logger, ErrorTraceService errorService, IWindowManager windowManager)
    {
        _options = options;
        _launcherUpdater = launcherUpdater;
        _logger = logger;
        _errorService = errorService;
        _windowManager = windowManager;
    }

    public async Task StartUpdater()
    {
        try
        {
            _logger.LogInformation("Start update checking");
            var currentVersion = _options.Value.LauncherVersion;
            var result = await _launcherUpdater.CheckUpdate(currentVersion);
            _logger.LogInformation("NeedUpdate: {NeedUpdate}, LatestVersion: {LatestVersion}", result.NeedUpdate, result.LatestVersion);

            if(result.NeedUpdate)
            {
                // A missing latest version is shown as the text "(null)" instead of stopping the
                // prompt.
                UpdaterWindow updateWindow = new UpdaterWindow(currentVersion, result.LatestVersion ?? "(null)");

                var cancellationTokenSource = new CancellationTokenSource();

                updateWindow.UpdateRequested += async (d, e) =>
                {
                    // Switching registers the updater window first, so closing the old main window
                    // never empties the manager's list, which would stop the application.
                    _windowManager.SwitchMainWindow(updateWindow);
                    _windowManager.CloseAllSubWindows();

                    // This Progress is created inside a click handler on the UI thread, so it
                    // captures that thread's context and SetUpdateProgress runs there for each
                    // report.
                    var progress = new Progress<ByteProgress>(p =>
                    {
                        updateWindow.SetUpdateProgress(p);
                    });
                    try
                    {
                        await _launcherUpdater.UpdateToLatestVersion(progress , cancellationTokenSource.Token);
                        // If no other window has opened since the other windows were closed, this
                        // is the last registered window, so closing it makes WpfWindowManager stop
                        // the application.
                        updateWindow.CloseWindow();
                    }
                    catch(Exception ex)
                    {
                        _logger.LogError(ex, "Error updating");
                        _errorService.Report(ex, GetType(), true);
                    }
                };
                updateWindow.Closed += (d, e) =>
                {
                    // Cancels a running UpdateToLatestVersion whenever the window closes,
                    // including through the cancel button.
                    cancellationTokenSource.Cancel();
                };
                updateWindow.Show();
            }
            
        }
        catch(Exception ex)
        {
            // Failures while checking for updates are reported under the Update error context.
            await _errorService.Report(ex, ErrorContexts.Update, true);
        }
    }
}
