/*
 * Game settings page that loads the user settings into its fields when shown and writes the edited
 * values back into the same setting object when unloaded. CurrentSetting carries that object from
 * Loaded to Unloaded. This page calls no save method itself. When an Instance is set, the page
 * shows its installed patch version, and the reset button reinstalls that instance's files behind
 * the window's confirm prompt and loading overlay.
 */
using BelroNia.ErrorReporter;
using BelroNia.Game.Instance;
using BelroNia.Game.Patch;
using BelroNia.UserSettings;
using System.Windows;
using System.Windows.Controls;

namespace BelroNia.UI.Wpf.Pages
{
    public partial class SettingGamePage : UserControl, IPage
    {
        private readonly IUserSettingService _userSettingService;
        private readonly PatchVersionService _patchVersionService;
        private readonly GamePatcherService _patcherService;
        private readonly ErrorTraceService _errorTraceService;

        public SettingGamePage(IUserSettingService userSettingService,
                               PatchVersionService patchVersionService,
                               GamePatcherService patcherService,
                               ErrorTraceService errorTraceService)
        {
            _userSettingService = userSettingService;
            _patchVersionService = patchVersionService;
            _patcherService = patcherService;
            _errorTraceService = errorTraceService;

            InitializeComponent();
        }

        public IWindow? Window { get; set; }
        public GameInstance? Instance { get; set; }

        /// <summary>
        /// Null until Loaded reads the setting; Unloaded depends on it being set and does nothing
        /// while it is null.
        /// </summary>
        private UserSetting? CurrentSetting;
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unloaded writes the edits into this same object, so the service's current value
                // is what gets changed.
                CurrentSetting = _userSettingService.Value;

                tbXmx.Text = CurrentSetting.Xmx.ToString();
                tbXms.Text = CurrentSetting.Xms.ToString();
                tbScreenWidth.Text = CurrentSetting.ScreenWidth.ToString();
                tbScreenHeight.Text = CurrentSetting.ScreenHeight.ToString();
                cbFullscreen.IsChecked = CurrentSetting.Fullscreen;
                tbJVMArguments.Text = CurrentSetting.JVMArguments;
                cbQuickMultiplay.IsChecked = CurrentSetting.UseQuickMultiplay;
                cbResourcePacks.IsChecked = CurrentSetting.UseResourcePacks;
                cbPatchServerDat.IsChecked = CurrentSetting.PatchServerDat;

                // The version label is filled only when the caller assigned Instance before the
                // page loaded.
                if (Instance != null)
                    tbPatchVersion.Text = "설치된 버전 " + await _patchVersionService.GetCurrentVersion(Instance.Id);
            }
            catch (Exception ex)
            {
                await _errorTraceService.Report(ex, ErrorContexts.UI);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Skips writing back when Loaded never got a setting, for example when reading it
            // threw.
            if (CurrentSetting == null)
                return;

            // Text that does not parse keeps the previous value. For example, "4096" becomes 4096,
            // but "4g" or an empty box leaves Xmx unchanged. The range is not checked, so "-1" is
            // accepted.
            CurrentSetting.Xmx = int.TryParse(tbXmx.Text, out var xmx) ? xmx : CurrentSetting.Xmx;
            CurrentSetting.Xms = int.TryParse(tbXms.Text, out var xms) ? xms : CurrentSetting.Xms;
            CurrentSetting.ScreenWidth = int.TryParse(tbScreenWidth.Text, out var width) ? width : CurrentSetting.ScreenWidth;
            CurrentSetting.ScreenHeight = int.TryParse(tbScreenHeight.Text, out var height) ? height : CurrentSetting.ScreenHeight;
            // A null (indeterminate) checkbox state is stored as false.
            CurrentSetting.Fullscreen = cbFullscreen.IsChecked.GetValueOrDefault();
            CurrentSetting.JVMArguments = tbJVMArguments.Text;
            CurrentSetting.UseQuickMultiplay = cbQuickMultiplay.IsChecked.GetValueOrDefault();
            CurrentSetting.UseResourcePacks = cbResourcePacks.IsChecked.GetValueOrDefault();
            CurrentSetting.PatchServerDat = cbPatchServerDat.IsChecked.GetValueOrDefault();
        }

        private async void btnResetGame_Click(object sender, RoutedEventArgs e)
        {
            // A reset needs both a target instance and a window for its prompts, so the click is
            // ignored if either is missing.
            if (Instance == null || Window == null)
                return;

            // The decline case returns before the loading overlay is shown, so no ClearLoading is
            // needed on this path.
            if (!await Window.ShowConfirm("게임 파일을 다시 설치할까요?"))
                return;

            try
            {
                Window.ShowLoading();
                // Reinstalls with no progress reporters and no way to cancel, so the overlay stays
                // until it finishes.
                await _patcherService.ForcePatch(Instance.Id, Instance.Patchers, null, null, CancellationToken.None);
                // Re-reads the version so the label matches the freshly installed files.
                tbPatchVersion.Text = "설치된 버전 " + await _patchVersionService.GetCurrentVersion(Instance.Id);
                await Window.ShowAlert("초기화 완료");
            }
            catch (Exception ex)
            {
                // On failure the success alert is skipped and the error is reported under the
                // reset-game context.
                await _errorTraceService.Report(ex, ErrorContexts.ResetGame);
            }
            finally
            {
                // In finally so the overlay is removed after both success and failure.
                Window.ClearLoading();
            }
        }
    }
}
