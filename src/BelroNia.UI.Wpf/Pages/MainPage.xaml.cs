/*
 * Main page for one game instance. When loaded, it checks that an instance and a signed-in session
 * exist, then fetches the server notice and the patch status concurrently and reports any failure.
 * Start, called from the start button or by a host page, switches to the progress panel and builds
 * a launcher for the instance. It streams the launcher's message and byte progress into the UI and
 * restores the main panel when launching ends or fails. Instance must be set before the page loads
 * or starts.
 */
using BelroNia.ErrorReporter;
using BelroNia.ErrorReporter.ErrorReporters;
using BelroNia.Game.Instance;
using BelroNia.Game.InstanceServer;
using BelroNia.Game.Patch;
using BelroNia.Services;
using BelroNia.Sessions;
using FishSyncClient.Progress;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace BelroNia.UI.Wpf.Pages
{
    public partial class MainPage : UserControl, IPage
    {
        private readonly ErrorTraceService _errorTraceService;
        private readonly MinecraftSessionService _sessionService;
        private readonly InstanceMetadataService _instanceServerService;
        private readonly GamePatcherService _patcherService;
        private readonly NaverCafeService _naverCafeService;
        private readonly LauncherWrapperFactory _launcherFactory;

        public MainPage(
            ViewLocator viewLocator,
            ErrorTraceService errorTraceService,
            MinecraftSessionService sessionService,
            GamePatcherService patcherService, 
            NaverCafeService naverCafeService,
            InstanceMetadataService instanceServerService, 
            LauncherWrapperFactory launcherFactory)
        {
            _errorTraceService = errorTraceService;
            _sessionService = sessionService;
            _patcherService = patcherService;
            _naverCafeService = naverCafeService;
            _instanceServerService = instanceServerService;
            _launcherFactory = launcherFactory;
            InitializeComponent();

            // Initial layout: the notice stays hidden until a notice arrives, the main panel is
            // shown and the patch progress panel is hidden.
            gridNotice.Visibility = Visibility.Collapsed;
            stkMain.Visibility = Visibility.Visible;
            stkPatch.Visibility = Visibility.Collapsed;
        }

        public IWindow? Window { get; set; }
        public GameInstance? Instance { get; set; }

        bool isLoaded = false;

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
                return;

            isLoaded = true;

            // A missing instance or missing session is reported, and the load ends with nothing
            // fetched.
            if (Instance is null)
            {
                await _errorTraceService.Report("Instance is null", ErrorContexts.UI);
                return;
            }

            if (!_sessionService.IsAuthenticated)
            {
                await _errorTraceService.Report("Not authenticated", ErrorContexts.UI);
                return;
            }

            try
            {
                var noticeTask = updateNotice(Instance.Id);
                // Only the first patcher listed for the instance is checked. An empty list throws
                // inside the try and is reported like a fetch failure.
                var patchVersionTask = updatePatchVersion(Instance.Id, Instance.Patchers.First());
                var boardTask = updateArticles(Instance.Id);

                // The three tasks run concurrently. If any of them fails, the exception surfaces
                // here and is reported under the patch context.
                await Task.WhenAll(noticeTask, patchVersionTask, boardTask);
                await noticeTask;
                await patchVersionTask;
                await boardTask;
            }
            catch (Exception ex)
            {
                await _errorTraceService.Report(ex, ErrorContexts.Patch);
            }
        }

        private async Task updateNotice(string id)
        {
            var serverMetadata = await _instanceServerService.GetMetadata(id);
            // A null metadata result or an empty notice leaves the notice panel collapsed.
            if (!string.IsNullOrEmpty(serverMetadata?.Notice))
            {
                tbNotice.Text = serverMetadata?.Notice;
                gridNotice.Visibility = Visibility.Visible;
            }
        }

        private async Task updatePatchVersion(string id, string patcherName)
        {
            bool versionInvalidate = await _patcherService.GetRequiredGamePatcher(patcherName)
                .CheckNewVersion(id);

            // When the patcher reports a newer version, the title shows an update-available
            // message; otherwise it shows an up-to-date message.
            if (versionInvalidate)
                lbTitle.Text = "새로운 업데이트가 있습니다";
            else
                lbTitle.Text = "최신 버전입니다";
        }

        private async Task updateArticles(string id)
        {
        }

        private void Tb_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The clicked text block carries its URL in Tag. A missing tag, or one that is not a
            // string, does nothing.
            var textBox = sender as TextBlock;
            var url = textBox?.Tag as string;
            if (!string.IsNullOrEmpty(url))
                Utils.ShellUtils.OpenUrl(url);
        }

        private async void btnStart_Click(object sender, RoutedEventArgs e)
        {
            await Start();
        }

        public async Task Start()
        {
            // The panels are swapped before any work starts so the progress bar is visible during
            // patching. The finally block swaps them back even when launching fails.
            stkMain.Visibility = Visibility.Collapsed;
            stkPatch.Visibility = Visibility.Visible;

            try
            {
                if (Instance is null)
                    throw new InvalidOperationException($"{nameof(Instance)} was null");

                var launcher = _launcherFactory.Create(Instance);
                // A Progress<T> created on the UI thread posts each report back to that thread, so
                // these handlers can update controls directly.
                launcher.MessageProgress = new Progress<PatchEventArgs>(e => lbProgressTitle.Text = e.Message);
                launcher.ByteProgress = new Progress<ByteProgress>(e =>
                {
                    pbProgress.Maximum = e.TotalBytes;
                    pbProgress.Value = e.ProgressedBytes;
                    var ratio = e.GetRatio();
                    // The text updates only for zero or a normal finite ratio; a NaN or infinite
                    // ratio leaves the last text in place. For example, 0.25 is formatted as 25
                    // percent in the current culture's percent format.
                    if (ratio == 0 || double.IsNormal(ratio))
                        lbProgressPercent.Text = e.GetRatio().ToString("p");
                });
                // The host window closes once the game has started. A crash is reported under the
                // Minecraft crash context.
                launcher.GameStarted += (_, _) => Window?.CloseWindow();
                launcher.GameCrashed += async (_, crash) =>
                {
                    await _errorTraceService.Report(crash, ErrorContexts.MinecraftCrash);
                };

                await launcher.Start();

            }
            catch (Exception ex)
            {
                await _errorTraceService.Report(ex, ErrorContexts.Patch);
            }
            finally
            {
                stkMain.Visibility = Visibility.Visible;
                stkPatch.Visibility = Visibility.Collapsed;
            }
        }

        private void gridNotice_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var ani = new DoubleAnimation(0.3, 0.7, TimeSpan.FromMilliseconds(200));
            bNotice.BeginAnimation(UIElement.OpacityProperty, ani);
        }

        private void gridNotice_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var ani = new DoubleAnimation(0.7, 0.3, TimeSpan.FromMilliseconds(200));
            bNotice.BeginAnimation(UIElement.OpacityProperty, ani);
        }
    }
}
