/*
 * Hosts the launcher shell: on load it fetches the first game instance, shows a login page, and
 * replaces it with the main page for that instance once silent or interactive sign-in completes.
 * Every child page goes through setPage, which hands it this page's window and refreshes the
 * avatar and user name from the session service. The settings and account dialogs both send their
 * logout event back to a login page with silent sign-in turned off.
 */
using BelroNia.ErrorReporter;
using BelroNia.Game.Instance;
using BelroNia.Sessions;
using BelroNia.UI.Wpf.Dialogs;
using BelroNia.Utils;
using CmlLib.Core.Auth;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace BelroNia.UI.Wpf.Pages
{
    public partial class LauncherPage : UserControl, IPage
    {
        private readonly ViewLocator _viewLocator;
        private readonly MinecraftSessionService _sessionService;
        private readonly GameInstanceService _instanceService;

        public LauncherPage(
            ViewLocator viewLocator, 
            MinecraftSessionService sessionService, 
            GameInstanceService instanceService)
        {
            _viewLocator = viewLocator;
            _sessionService = sessionService;
            _instanceService = instanceService;

            InitializeComponent();
        }

        /// <summary>
        /// Handed to each child page in setPage so that page can show dialogs or close the window
        /// through the same host.
        /// </summary>
        public IWindow? Window { get; set; }
        public GameInstance? Instance { get; set; }

        public ImageSource? ProfileImage
        {
            get => imgProfile.ImageSource;
            set => imgProfile.ImageSource = value;
        }

        /// <summary>
        /// The window is assigned before the page becomes content, so the page already has it when
        /// its own Loaded handler runs. The profile refresh picks up any sign-in or logout since
        /// the last swap.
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
            // Both sign-in outcomes lead to the same main page here. Only the overlay variant
            // treats them differently.
            page.SilentAuthenticationCompleted += (_, _) => setMainPage();
            page.InteractiveAuthenticationCompleted += (_, _) => setMainPage();
            setPage(page);
        }

        private void setMainPage()
        {
            if (Instance is null)
                throw new InvalidOperationException("Instance not set");

            var page = _viewLocator.CreateMainPage(Instance);
            setPage(page);
        }

        private void showSettingDialog(GameInstance instance)
        {
            var dialog = _viewLocator.CreateSettingDialog(instance);
            dialog.LoggedOut += SettingDialog_LoggedOut;
            Window?.ShowDialog(dialog);
        }

        private void showAccountDialog(GameInstance instance)
        {
            var dialog = _viewLocator.CreateSettingDialog("account", instance);
            dialog.LoggedOut += SettingDialog_LoggedOut;
            Window?.ShowDialog(dialog);
        }

        /// <summary>
        /// Passing false keeps the new login page from attempting a silent sign-in right after the
        /// user logged out.
        /// </summary>
        private void SettingDialog_LoggedOut(object? sender, EventArgs e)
        {
            setLoginPage(false);
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Instance is assigned before the login page is created because a completed sign-in
            // calls setMainPage, which throws while Instance is null.
            var firstInstance = await _instanceService.GetFirstInstance();
            Instance = firstInstance;
            setLoginPage(true);

            // Only a host that is a WPF Window gets its title set to the instance's display name.
            if (Window is Window window)
                window.Title = Instance.DisplayName;
        }

        public void UpdateProfile()
        {
            // The avatar is requested from a public avatar service using the session's UUID.
            // Without a session, both the picture and the name are cleared.
            if (_sessionService.IsAuthenticated)
            {
                var session = _sessionService.GetSession();
                ProfileImage = new BitmapImage(new Uri($"https://crafatar.com/avatars/{session.UUID}"));
                tbUsername.Text = session.Username;
            }
            else
            {
                ProfileImage = null;
                tbUsername.Text = "";
            }
        }

        private void btnYoutube_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShellUtils.OpenUrl("https://youtube.com");
        }

        private void btnDiscord_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShellUtils.OpenUrl("https://discord.com");
        }

        private void btnNaverCafe_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShellUtils.OpenUrl("https://cafe.naver.com/examplecafe");
        }

        private void btnSetting_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            showSettingDialog(Instance!);
        }

        private void btnProfile_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            showAccountDialog(Instance!);
        }

        private void btnProfile_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Fades the hover overlay in over 100 ms, and the leave handler runs the reverse.
            // Starting a new animation on the opacity property replaces any that is still running.
            var ani = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(100));
            gridProfileHover.BeginAnimation(UIElement.OpacityProperty, ani);
        }

        private void btnProfile_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var ani = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(100));
            gridProfileHover.BeginAnimation(UIElement.OpacityProperty, ani);
        }
    }
}
