/*
 * Settings page that copies the current user setting into its controls when loaded. When unloaded,
 * it writes the login mode and error-report choice back into that same setting object. The
 * login-mode list is filled with the name of each injected authentication handler. Other buttons
 * check the WebView2 installation and report the result through the host window, or open the
 * application base folder or its logs subfolder.
 */
using BelroNia.ErrorReporter;
using BelroNia.MinecraftSessions;
using BelroNia.UserSettings;
using BelroNia.Utils;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace BelroNia.UI.Wpf.Pages
{
    /// <summary>
    /// SettingLauncherPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingLauncherPage : UserControl, IPage
    {
        private readonly IUserSettingService _userSettingService;
        private readonly IEnumerable<IMinecraftAuthenticationHandler> _handlers; 
        private readonly ErrorTraceService _errorTraceService;
        private readonly ILogger<SettingLauncherPage> _logger;

        public SettingLauncherPage(IUserSettingService userSettingService,
                                   ErrorTraceService errorTraceService,
                                   IEnumerable<IMinecraftAuthenticationHandler> handlers,
                                   ILogger<SettingLauncherPage> logger)
        {
            _userSettingService = userSettingService;
            _errorTraceService = errorTraceService;
            _handlers = handlers;  
            _logger = logger;

            InitializeComponent();
        }

        public IWindow? Window { get; set; }

        /// <summary>
        /// Null until Loaded succeeds in reading the setting, which lets Unloaded skip writing back
        /// when nothing was loaded.
        /// </summary>
        private UserSetting? CurrentSetting;
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CurrentSetting = _userSettingService.Value;

                cbLoginMode.Items.Clear();
                foreach (var handler in _handlers)
                {
                    cbLoginMode.Items.Add(handler.GetHandlerName());
                }
                // Selects the entry by its text, which is why the items are filled from the
                // handlers first.
                cbLoginMode.Text = CurrentSetting.AuthenticationHandler;
                cbError.IsChecked = CurrentSetting.ReportError;

                tbInstallId.Text = "InstallId " + CurrentSetting.InstallId;
            }
            catch (Exception ex)
            {
                // Any failure while reading or displaying the setting is reported under the UI
                // context instead of escaping the async void handler.
                await _errorTraceService.Report(ex, ErrorContexts.UI);
            }
        }
 
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (CurrentSetting == null)
                return;

            // Changes go straight into the shared setting object; this handler performs no
            // explicit save.
            CurrentSetting.AuthenticationHandler = cbLoginMode.Text;
            // A checkbox left unset or indeterminate counts as false.
            CurrentSetting.ReportError = cbError.IsChecked.GetValueOrDefault();
        }

        private void btnCheckWebView_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var result = WebView2Install.CheckWebView2Install();
                _logger.LogInformation("CheckWebView2Install result: {Result}", result);

                // With no host window the result is only logged and nothing is shown.
                Window?.ShowAlert("설치 확인 결과 : " + (result ? "정상 설치" : "재설치 필요"));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to check webview2 installation");
                // The full exception text, including the stack trace, is shown to the user as well
                // as logged.
                Window?.ShowAlert("설치 확인 실패\n" + ex.ToString());
            }
        }
        private void btnLauncherFolder_Click(object sender, RoutedEventArgs e)
        {
            ShellUtils.OpenUrl(AppDomain.CurrentDomain.BaseDirectory);
        }
        private void btnLog_Click(object sender, RoutedEventArgs e)
        {
            ShellUtils.OpenInExplorer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs"));
        }
    }
}
