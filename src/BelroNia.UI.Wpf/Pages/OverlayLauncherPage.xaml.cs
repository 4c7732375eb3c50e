/*
 * Overlay variant of the launcher shell: it loads the first game instance, shows a login page and
 * swaps child pages into the content area, giving each one the window and refreshing the profile
 * button. Unlike the plain launcher, an interactive sign-in goes straight to a main page that
 * starts the game at once, while a silent sign-in only shows the main page. Logging out from
 * either dialog returns to a login page with silent sign-in off.
 */
using BelroNia.Game.Instance;
using BelroNia.Sessions;
using BelroNia.UI.Wpf.Dialogs;
using BelroNia.Utils;
using CmlLib.Core.Auth;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BelroNia.UI.Wpf.Pages
{
    /// <summary>
    /// OverlayLauncherPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class OverlayLauncherPage : UserControl, IPage
    {
        private readonly ViewLocator _viewLocator;
        private readonly GameInstanceService _instanceService;
        private readonly MinecraftSessionService _sessionService;

        public OverlayLauncherPage(
            ViewLocator viewLocator, 
            GameInstanceService gameInstanceService, 
            MinecraftSessionService sessionService)
        {
            _viewLocator = viewLocator;
            _instanceService = gameInstanceService;
            _sessionService = sessionService;
            InitializeComponent();
        }

        public IWindow? Window { get; set; }
        public GameInstance? Instance { get; set; }

        public ImageSource? ProfileImage
        {
            get => imgProfile.ImageSource;
            set => imgProfile.ImageSource = value;
        }

        /// <summary>
        /// Assigns the window first so the new page can reach the host, then updates the profile
        /// button for the current session.
        /// </summary>
        private void setPage(IPage page)
        {
            page.Window = Window;
            content.Content = page;
            UpdateProfile();
        }

        private void setLoginPage(bool useSilentAuth)
        {
            var page = _viewLocator.CreateLoginPage(useSilentAuth);
            page.SilentAuthenticationCompleted += (_, _) => setMainPage();
            // This event follows a press of the login button, so this path launches immediately. A
            // silent sign-in at startup only shows the page.
            page.InteractiveAuthenticationCompleted += (_, _) => setStartPage();
            setPage(page);
        }

        private void setMainPage()
        {
            if (Instance is null)
                throw new InvalidOperationException($"{nameof(Instance)} was null");

            var page = _viewLocator.CreateMainPage(Instance);
            setPage(page);
        }

        private void setStartPage()
        {
            if (Instance is null)
                throw new InvalidOperationException($"{nameof(Instance)} was null");

            var page = _viewLocator.CreateMainPage(Instance);
            setPage(page);
            // Start runs without being awaited. It reports its own errors and restores its panels
            // in its finally block.
            _ = page.Start();
        }

        private void showSettingDialog()
        {
            var dialog = _viewLocator.CreateSettingDialog(Instance!);
            dialog.LoggedOut += SettingDialog_LoggedOut;
            Window?.ShowDialog(dialog);
        }

        private void showAccountDialog()
        {
            var dialog = _viewLocator.CreateSettingDialog("account", Instance!);
            dialog.LoggedOut += SettingDialog_LoggedOut;
            Window?.ShowDialog(dialog);
        }

        /// <summary>
        /// Both dialogs share this handler. Passing false keeps the new login page from trying a
        /// silent sign-in.
        /// </summary>
        private void SettingDialog_LoggedOut(object? sender, EventArgs e)
        {
            setLoginPage(false);
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Instance is assigned before the login page exists because both completion handlers
            // throw while it is null.
            var firstInstance = await _instanceService.GetFirstInstance();
            Instance = firstInstance;
            setLoginPage(true);

            if (Window is Window window)
                window.Title = Instance.DisplayName;
        }

        public void UpdateProfile()
        {
            // The profile button is visible only while a session exists. Its avatar comes from a
            // public avatar service, keyed by the session UUID.
            if (_sessionService.IsAuthenticated)
            {
                var session = _sessionService.GetSession();
                ProfileImage = new BitmapImage(new Uri($"https://crafatar.com/avatars/{session.UUID}"));
                btnProfile.Visibility = Visibility.Visible;
            }
            else
            {
                btnProfile.Visibility = Visibility.Collapsed;
                ProfileImage = null;
            }
        }

        /// <summary>
        /// Each of these handlers opens a fixed external page through ShellUtils.
        /// </summary>
        private void btnNaverCafe_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShellUtils.OpenUrl("https://cafe.naver.com/examplecafe");
        }

        private void btnYoutube_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShellUtils.OpenUrl("https://youtube.com");
        }

        private void btnDiscord_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShellUtils.OpenUrl("https://discord.com");
        }

        private void btnSetting_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            showSettingDialog();
        }

        private void btnProfile_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            showAccountDialog();
        }
    }
}
