/*
 * Sign-in page that, once per load, does one of three things: reports an existing session, tries a
 * silent sign-in, or waits for the user to press the login button for an interactive one. Success
 * is raised through two separate events so the hosting page can react to each differently. The
 * login button stays disabled, with an in-progress label, while any attempt runs.
 */
using BelroNia.ErrorReporter;
using BelroNia.Sessions;
using BelroNia.UI.Wpf.Controls;
using System.Windows;
using System.Windows.Controls;

namespace BelroNia.UI.Wpf.Pages
{
    public partial class LoginPage : UserControl, IPage
    {
        private readonly ErrorTraceService _errorTraceService;
        private readonly MinecraftSessionService _sessionService;

        public LoginPage(ErrorTraceService errorTraceService, MinecraftSessionService sessionService)
        {
            _errorTraceService = errorTraceService;
            _sessionService = sessionService;

            InitializeComponent();
        }

        public bool UseSilentAuthentication { get; set; } = true;

        public IWindow? Window { get; set; }
        public event EventHandler? SilentAuthenticationCompleted;
        public event EventHandler? InteractiveAuthenticationCompleted;

        /// <summary>
        /// WPF can raise Loaded again when the control is re-added to the tree. This flag makes the
        /// startup sign-in check run only once.
        /// </summary>
        bool isLoaded = false;

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
                return;

            isLoaded = true;
            setLoginStatus(true);

            // An existing session counts as a silent success, so no sign-in call is made.
            if (_sessionService.IsAuthenticated)
            {
                SilentAuthenticationCompleted?.Invoke(this, EventArgs.Empty);
            }
            else if (UseSilentAuthentication)
            {
                try
                {
                    await _sessionService.AuthenticateSilently();
                    SilentAuthenticationCompleted?.Invoke(this, EventArgs.Empty);
                }
                catch
                {
                    setLoginStatus(false);
                }
            }

            // Reached on every path, so the button is re-enabled whether silent sign-in succeeded,
            // failed or was skipped.
            setLoginStatus(false);
        }

        private async void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                setLoginStatus(true);
                await _sessionService.AuthenticateInteractively();
                InteractiveAuthenticationCompleted?.Invoke(this, EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
                // pass
            }
            catch (Exception ex)
            {
                // Only failures other than cancellation get here. A cancelled interactive sign-in
                // ends with no report, and the finally block still re-enables the button.
                await _errorTraceService.Report(ex, ErrorContexts.MicrosoftXboxLogin);
            }
            finally
            {
                setLoginStatus(false);
            }
        }

        private void setLoginStatus(bool value)
        {
            if (value)
            {
                btnLogin.IsEnabled = false;
                btnLogin.Content = "로그인 중...";
            }
            else
            {
                btnLogin.IsEnabled = true;
                btnLogin.Content = "로그인";
            }
        }
    }
}
