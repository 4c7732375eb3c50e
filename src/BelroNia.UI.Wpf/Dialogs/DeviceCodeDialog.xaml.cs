/*
 * Presents a device-code sign-in prompt. Handle opens the dialog in the main window and shows the
 * verification link and user code, a timer counts down to expiry, and Done or the cancel button
 * ends it. Handle and Done marshal onto the UI thread with Dispatcher.Invoke, so they can be
 * called from a background thread. The stored cancellation source lets the cancel button signal
 * cancellation to whoever passed it in.
 */
using BelroNia.MinecraftSessions;
using BelroNia.Utils;
using Microsoft.Identity.Client;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BelroNia.UI.Wpf.Dialogs
{
    /// <summary>
    /// DeviceCodeDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DeviceCodeDialog : UserControl, IDialog, IDeviceCodeHandler
    {
        private readonly IWindowManager _windowManager;
        private readonly DispatcherTimer _timer;

        DeviceCodeResult? codeResult = null;
        CancellationTokenSource? cts;

        public DeviceCodeDialog(IWindowManager windowManager)
        {
            _windowManager = windowManager;

            // Ticks every 500 ms, twice per displayed second, so the countdown keeps up with each
            // passing second.
            _timer = new DispatcherTimer();
            _timer.Tick += Timer_Tick;
            _timer.Interval = TimeSpan.FromMilliseconds(500);

            InitializeComponent();
        }

        public bool DialogResult { get; private set; }

        public event EventHandler<bool>? DialogEnded;

        /// <summary>
        /// Stores the result and token source for the timer and the cancel button, fills the link
        /// and code, then starts the countdown.
        /// </summary>
        public void Handle(DeviceCodeResult result, CancellationTokenSource cts)
        {
            Dispatcher.Invoke(() =>
            {
                _windowManager.GetMainWindow().ShowDialog(this);

                codeResult = result;
                this.cts = cts;

                tbLink.Inlines.Clear();
                tbLink.Inlines.Add(codeResult.VerificationUrl);
                tbLink.NavigateUri = new Uri(codeResult.VerificationUrl);
                tbCode.Text = codeResult.UserCode;

                _timer.Start();
            });
        }

        /// <summary>
        /// Clearing codeResult makes any late tick do nothing; subscribers to DialogEnded receive
        /// true.
        /// </summary>
        public void Done()
        {
            Dispatcher.Invoke(() =>
            {
                codeResult = null;
                cts = null;

                _timer.Stop();

                DialogResult = true;
                DialogEnded?.Invoke(this, DialogResult);
            });
        }

        #region UI Event Handler

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        #endregion

        #region Implement IDialog

        public void StartDialog()
        {
        }

        public void CloseDialog()
        {
            DialogEnded?.Invoke(this, DialogResult);
        }

        #endregion

        /// <summary>
        /// Example: 4 minutes 5 seconds left formats as 04:05 before the suffix; the colon is
        /// escaped because a TimeSpan custom format only accepts it as an escaped literal.
        /// </summary>
        private void Timer_Tick(object? sender, EventArgs e)
        {
            if (codeResult == null)
                return;

            var remain = codeResult.ExpiresOn - DateTimeOffset.Now;
            tbTimer.Text = $"{remain:mm\\:ss} 남음";
        }

        /// <summary>
        /// Cancels only when Handle has stored a source; the dialog ends with false either way.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (cts != null)
            {
                cts.Cancel();
            }

            DialogResult = false;
            DialogEnded?.Invoke(this, DialogResult);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _timer.Stop();
        }

        private void tbLink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            ShellUtils.OpenUrl(e.Uri.ToString());
        }

        private void tbCode_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Clipboard.SetText(tbCode.Text);
        }
    }
}
