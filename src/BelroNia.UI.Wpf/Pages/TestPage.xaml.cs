/*
 * Developer page whose buttons exercise the host window's dialog features: an alert, and a confirm
 * whose result is echoed in a second alert. Others show a five-second loading overlay and an error
 * report dialog filled with placeholder values.
 */
using BelroNia.ErrorReporter;
using BelroNia.UI.Wpf.Dialogs;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace BelroNia.UI.Wpf.Pages
{
    /// <summary>
    /// TestPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class TestPage : UserControl, IPage
    {
        public TestPage()
        {
            InitializeComponent();
        }

        public IWindow? Window { get; set; }

        private void btnAlert_Click(object sender, RoutedEventArgs e)
        {
            Window?.ShowAlert("Alert 메세지 표시합니다.");
        }

        private async void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // Returns early because the confirm result has to be awaited from a non-null window.
            if (Window == null)
            {
                return;
            }
            var result = await Window.ShowConfirm("Confirm 메세지 표시합니다.");
            // Appends the confirm's result to the text of a follow-up alert.
            await Window.ShowAlert("결과: " + result);
        }

        private async void btnLoading_Click(object sender, RoutedEventArgs e)
        {
            Window?.ShowLoading();
            await Task.Delay(5000);
            Window?.ClearLoading();
        }

        private void btnErrorReport_Click(object sender, RoutedEventArgs e)
        {
            // Each text field is set to its own property name, so the dialog shows which value
            // lands in which place.
            var dummy = new ErrorTraceReport(new ErrorReport()
            {
                Id = "id",
                ErrorContext = nameof(ErrorReport.ErrorContext),
                ErrorLog = nameof(ErrorReport.ErrorLog),
                ErrorObject = nameof(ErrorReport.ErrorObject),
                Message = nameof(ErrorReport.Message)
            })
            {
                AppName = nameof(ErrorTraceReport.AppName),
                AppVersion = nameof(ErrorTraceReport.AppVersion),
                Time = DateTime.Now,
                TraceId = nameof(ErrorTraceReport.TraceId),
            };
            var dialog = new ErrorReportDialog(dummy);

            Window?.ShowDialog(dialog);
        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
