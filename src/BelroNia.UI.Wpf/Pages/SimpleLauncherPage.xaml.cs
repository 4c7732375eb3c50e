/*
 * Main launcher page that moves between four visual states: login idle, login in progress, main
 * (ready to play) and patching. On load it picks the first game instance, shows whether a patch
 * update exists and tries a silent sign-in. Pressing start first signs in interactively if needed.
 * It then builds a launcher wrapper for the instance, routes message and byte progress into the
 * patch panel, and starts the game. The host window closes once the game starts, and crashes or
 * failures go to the error trace service.
 */
using BelroNia.ErrorReporter;
using BelroNia.ErrorReporter.ErrorReporters;
using BelroNia.Game.Instance;
using BelroNia.Game.InstanceServer;
using BelroNia.Game.Launcher;
using BelroNia.Game.Patch;
using BelroNia.Sessions;
using BelroNia.UI.Wpf.Dialogs;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelroNia.UI.Wpf.Pages
{
    public partial class SimpleLauncherPage : UserControl, IPage
    {
        private readonly ViewLocator _viewLocator;

        private readonly MinecraftSessionService _sessionService;
        private readonly GamePatcherService _patcherService;
        private readonly GameInstanceService _instanceService;
        private readonly InstanceMetadataService _instanceServerService;
        private readonly ErrorTraceService _errorTraceService;
        private readonly LauncherWrapperFactory _launcherWrapperFactory;

        public SimpleLauncherPage(ViewLocator viewLocator,
                                  MinecraftSessionService sessionService,
                                  GamePatcherService patcherService,
                                  GameLauncherService launcherService,
                                  GameInstanceService instanceService,
                                  InstanceMetadataService instanceServerService,
                                  ErrorTraceService errorTraceService,
                                  LauncherWrapperFactory launcherWrapper)
        {
            _viewLocator = viewLocator;

            _sessionService = sessionService;
            _patcherService = patcherService;
            _instanceService = instanceService;
            _instanceServerService = instanceServerService;
            _errorTraceService = errorTraceService;
            _launcherWrapperFactory = launcherWrapper;

            InitializeComponent();
        }

        public IWindow? Window { get; set; }
        public GameInstance? Instance { get; set; }

        /// <summary>
        /// Set on the first Loaded call so later Loaded events do not repeat the instance lookup
        /// and sign-in.
        /// </summary>
        private bool isLoading = false;

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (isLoading) return;
            isLoading = true;

            // Stores the first instance as the page's target; btnStart falls back to the same
            // lookup if Instance is still null.
            var defaultInstance = await _instanceService.GetFirstInstance();
            Instance = defaultInstance;

            updatePatchVersion();
            setLoginLoadingState();

            // An existing session skips sign-in; otherwise a failed silent attempt leaves the page
            // in login idle, so the start button triggers interactive login.
            if (_sessionService.IsAuthenticated)
            {
                setMainState();
            }
            else
            {
                try
                {
                    await _sessionService.AuthenticateSilently();
                    setMainState();
                }
                catch
                {
                    setLoginIdleState();
                    return;
                }
            }
        }

        /// <summary>
        /// Queries only the first patcher of the first instance. With no instance, hasNew is false
        /// and the title reports being up to date. Any error is reported under the Patch context
        /// and leaves the title unchanged.
        /// </summary>
        private async Task updatePatchVersion()
        {
            try
            {
                var defaultInstance = await _instanceService.GetFirstInstance();
                var hasNew = defaultInstance is not null && await _patcherService
                    .GetRequiredGamePatcher(defaultInstance.Patchers.First())
                    .CheckNewVersion(defaultInstance.Id);
                if (hasNew)
                {
                    lbTitle.Text = "새로운 업데이트가 있습니다";
                }
                else
                {
                    lbTitle.Text = "최신 버전입니다";
                }
            }
            catch (Exception ex)
            {
                await _errorTraceService.Report(ex, ErrorContexts.Patch);
            }
        }

        private async void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // The start button doubles as the login button: with no session it runs interactive
            // login first and continues to launch only if that succeeds.
            if (_sessionService.IsAuthenticated == false)
            {
                try
                {
                    setLoginLoadingState();
                    await _sessionService.AuthenticateInteractively();
                }
                catch (OperationCanceledException)
                {
                    // A cancelled login is not reported; the finally block still restores the idle
                    // login state.
                    return;
                }
                catch (Exception ex)
                {
                    await _errorTraceService.Report(ex, ErrorContexts.MicrosoftXboxLogin);
                    return;
                }
                finally
                {
                    // Also runs on success, briefly showing the idle state before setPatchState
                    // replaces it.
                    setLoginIdleState();
                }
            }

            setPatchState();
            try
            {
                var launcher = _launcherWrapperFactory.Create(Instance ?? await _instanceService.GetFirstInstance());

                // Progress<T> captures the UI synchronization context when constructed here, so
                // these callbacks can update controls even if the launcher reports from another
                // thread.
                launcher.MessageProgress = new Progress<PatchEventArgs>(progress => lbProgressTitle.Text = progress.Message);
                launcher.ByteProgress = new Progress<FishSyncClient.Progress.ByteProgress>(prog =>
                {
                    pbProgress.Maximum = prog.TotalBytes;
                    pbProgress.Value = prog.ProgressedBytes;

                    var ratio = prog.GetRatio();
                    // double.IsNormal rejects NaN, infinity and zero, so zero is allowed
                    // explicitly; the percentage text is only updated for zero or a normal ratio.
                    // For example, a ratio of 0.5 formats with the p specifier as 50.00 percent,
                    // with culture-dependent spacing.
                    if (ratio == 0 || double.IsNormal(ratio)) // zero, normal has value
                    {
                        lbProgressPercent.Text = prog.GetRatio().ToString("p");
                    }
                });
                launcher.GameCrashed += async (_, crash) =>
                {
                    await _errorTraceService.Report(crash, ErrorContexts.MinecraftCrash);
                    setMainState();
                };
                // Once the game has started, the host window is closed if one is set.
                launcher.GameStarted += (_, _) => Window?.CloseWindow();

                await launcher.Start();
            }
            catch (Exception ex)
            {
                await _errorTraceService.Report(ex, ErrorContexts.Patch);
            }
            finally
            {
                // Whatever the outcome, the page returns to the main state after Start completes
                // or throws.
                setMainState();
            }
        }
        private void lbSetting_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The current Instance, which may be null, is passed to the settings dialog.
            var setting = _viewLocator.CreateSettingDialog(Instance);
            setting.LoggedOut += Setting_LoggedOut;

            Window?.ShowDialog(setting);
        }

        private void Setting_LoggedOut(object? sender, EventArgs e) => setLoginIdleState();

        private void setLoginIdleState()
        {
            stkMain.Visibility = Visibility.Visible;
            stkPatch.Visibility = Visibility.Collapsed;

            lbUsername.Text = "";

            btnStart.Content = "로그인";
            btnStart.IsEnabled = true;
        }

        private void setLoginLoadingState()
        {
            stkMain.Visibility = Visibility.Visible;
            stkPatch.Visibility = Visibility.Collapsed;

            lbUsername.Text = "";

            btnStart.Content = "로그인 중...";
            btnStart.IsEnabled = false;
        }

        /// <summary>
        /// Reads the username from the current session, whereas the idle and loading states blank
        /// it.
        /// </summary>
        private void setMainState()
        {
            stkMain.Visibility = Visibility.Visible;
            stkPatch.Visibility = Visibility.Collapsed;

            lbUsername.Text = _sessionService.GetSession().Username;

            btnStart.Content = "게임 시작";
            btnStart.IsEnabled = true;
        }

        /// <summary>
        /// Hides the main panel and resets the patch panel's title, bar and percentage so each run
        /// starts from zero.
        /// </summary>
        private void setPatchState()
        {
            lbUsername.Text = _sessionService.GetSession().Username;

            stkMain.Visibility = Visibility.Collapsed;
            stkPatch.Visibility = Visibility.Visible;
            lbProgressTitle.Text = "준비";
            pbProgress.Value = 0;
            lbProgressPercent.Text = $"0.00%";
        }
    }
}
