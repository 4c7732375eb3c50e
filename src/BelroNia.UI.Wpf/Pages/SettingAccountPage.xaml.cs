/*
 * Settings page that shows the signed-in user name and signs out through MinecraftSessionService.
 * It raises LoggedOut so the hosting code can react. Sign-out failures go to the error tracer
 * instead of crashing the page.
 */
using BelroNia.ErrorReporter;
using BelroNia.Sessions;
using System.Windows;
using System.Windows.Controls;

namespace BelroNia.UI.Wpf.Pages
{
    public partial class SettingAccountPage : UserControl, IPage
    {
        private readonly MinecraftSessionService _sessionService;
        private readonly ErrorTraceService _errorTraceService;

        public SettingAccountPage(MinecraftSessionService sessionService, ErrorTraceService errorTraceService)
        {
            _sessionService = sessionService;
            _errorTraceService = errorTraceService;

            InitializeComponent();
        }

        public IWindow? Window { get; set; }

        public event EventHandler? LoggedOut;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // GetSession throws when there is no session, so IsAuthenticated is checked first and
            // the box is left empty otherwise.
            tbUsername.Text = _sessionService.IsAuthenticated ? _sessionService.GetSession().Username : "";
        }

        private async void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Blocks repeat clicks while sign-out runs; the finally block re-enables the
                // button whether or not sign-out fails.
                btnLogout.IsEnabled = false;
                await _sessionService.Signout();
                tbUsername.Text = "";
                // Raised only after Signout returns, so listeners never see a logout that failed.
                LoggedOut?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // On failure the username stays shown and LoggedOut is not raised; the error is
                // reported under the login context.
                await _errorTraceService.Report(ex, ErrorContexts.MicrosoftXboxLogin);
            }
            finally
            {
                btnLogout.IsEnabled = true;
            }
        }
    }
}
