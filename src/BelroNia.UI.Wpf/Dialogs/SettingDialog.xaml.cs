/*
 * Settings dialog that also acts as a small window host. SetPage swaps four injected pages into
 * its content area, a side-button strip marks the active page, and nested dialogs appear in an
 * overlay grid. On load it opens the account page when InitialPage is "account" and the game page
 * otherwise. ShowAlert and ShowConfirm wrap an AlertDialog in a task that completes when the alert
 * ends. The close button, CloseDialog and CloseWindow all raise DialogEnded with false.
 */
using BelroNia.Game.Instance;
using BelroNia.UI.Wpf.Controls;
using BelroNia.UI.Wpf.Pages;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace BelroNia.UI.Wpf.Dialogs
{
    /// <summary>
    /// SettingDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingDialog : UserControl, IWindow, IDialog
    {
        private readonly SettingAboutPage _aboutPage;
        private readonly SettingAccountPage _accountPage;
        private readonly SettingGamePage _gamePage;
        private readonly SettingLauncherPage _launcherPage;

        public GameInstance? Instance { get; set; }

        public event EventHandler? LoggedOut;
        public event EventHandler<bool>? DialogEnded;

        public bool DialogResult => false;

        public string? InitialPage { get; set; }

        public bool IsClosed { get; set; } = false;

        public SettingDialog(SettingAboutPage aboutPage, SettingAccountPage accountPage, SettingGamePage gamePage,
            SettingLauncherPage launcherPage)
        {
            _aboutPage = aboutPage;
            _accountPage = accountPage;
            _gamePage = gamePage;
            _launcherPage = launcherPage;

            // Re-raises the account page's logout with this dialog as the sender, so subscribers
            // only need to know the dialog.
            _accountPage.LoggedOut += (_, _) => LoggedOut?.Invoke(this, EventArgs.Empty);

            InitializeComponent();
        }

        #region Implement IDialog

        public void StartDialog()
        {
        }

        public void CloseDialog()
        {
            DialogEnded?.Invoke(this, DialogResult);
        }

        #endregion

        #region UI Event Handler

        private void btnClose_MouseUp(object sender, MouseButtonEventArgs e)
        {
            DialogEnded?.Invoke(this, DialogResult);
        }

        public void ShowAccountPage()
        {
            SetPage(_accountPage);
            selectSideButton(btnAccount);
        }

        private void btnAccount_Click(object sender, MouseButtonEventArgs e)
        {
            ShowAccountPage();
        }

        /// <summary>
        /// Instance is copied to the page before the page is shown, so the page uses the instance
        /// current at that moment; a later change to Instance reaches it only on the next call.
        /// </summary>
        public void ShowGamePage()
        {
            _gamePage.Instance = Instance;
            SetPage(_gamePage);
            selectSideButton(btnGame);
        }

        private void btnGame_Click(object sender, MouseButtonEventArgs e)
        {
            ShowGamePage();
        }

        private void btnLauncher_Click(object sender, MouseButtonEventArgs e)
        {
            SetPage(_launcherPage);
            selectSideButton(sender as SideButton);
        }

        private void btnAbout_Click(object sender, MouseButtonEventArgs e)
        {
            SetPage(_aboutPage);
            selectSideButton(sender as SideButton);
        }

        #endregion

        /// <summary>
        /// Clears IsSelected on every SideButton in the strip, then sets it on the chosen one; null
        /// leaves all of them unselected. Each change repaints through the button's own callback.
        /// </summary>
        private void selectSideButton(SideButton? selectedButton)
        {
            foreach (var child in stkSideButton.Children)
            {
                if (child is SideButton sb)
                {
                    sb.IsSelected = false;
                }
            }

            if (selectedButton != null)
            {
                selectedButton.IsSelected = true;
            }
        }

        /// <summary>
        /// IsClosed is reset on every load, undoing an earlier CloseWindow. Any InitialPage other
        /// than "account", including null, shows the game page.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            IsClosed = false;

            if (InitialPage == "account")
            {
                ShowAccountPage();
            }
            else
            {
                ShowGamePage();
            }
        }

        #region Implement IWindow

        public void SetPage(IPage page)
        {
            page.Window = this;
            content.Content = page;
        }

        /// <summary>
        /// Fades the overlay from 0 to 1 opacity over 200 ms. The handler added here hides the
        /// overlay and drops the dialog when it ends, and a new handler is added on every call.
        /// </summary>
        public void ShowDialog(IDialog dialog)
        {
            contentDialog.Content = dialog;
            gridDialog.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200)));
            gridDialog.Visibility = Visibility.Visible;

            dialog.DialogEnded += (_, _) =>
            {
                gridDialog.Visibility = Visibility.Collapsed;
                contentDialog.Content = null;
            };
        }

        public void ShowLoading()
        {
            gridLoading.Visibility = Visibility.Visible;
        }

        public void ClearLoading()
        {
            gridLoading.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Implement ISharedWindow

        /// <summary>
        /// The completion handler is attached before ShowDialog adds its own, so the task is
        /// completed before the overlay-hiding handler runs.
        /// </summary>
        public async Task ShowAlert(string message)
        {
            var tcs = new TaskCompletionSource();

            var dialog = AlertDialog.CreateAlert(message);
            dialog.DialogEnded += (_, _) => tcs.SetResult();
            ShowDialog(dialog);
            dialog.StartDialog();

            await tcs.Task;
        }

        /// <summary>
        /// Resolves to the bool passed with DialogEnded, which is the alert's yes/no outcome.
        /// </summary>
        public async Task<bool> ShowConfirm(string message)
        {
            var tcs = new TaskCompletionSource<bool>();

            var dialog = AlertDialog.CreateConfirm(message, "네", "아니요");
            dialog.DialogEnded += (_, result) => tcs.SetResult(result);
            ShowDialog(dialog);
            dialog.StartDialog();

            return await tcs.Task;
        }

        #endregion

        public void CloseWindow()
        {
            IsClosed = true;
            DialogEnded?.Invoke(this, DialogResult);
        }
    }
}
