/*
 * Shows an error trace report. The title is the error message, the log box gets a header of report
 * metadata followed by the error log, and each offered solution becomes a button that runs it. The
 * link button is hidden when the error has no link. The close button and CloseDialog both end the
 * dialog with false.
 */
using BelroNia.ErrorReporter;
using BelroNia.Utils;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace BelroNia.UI.Wpf.Dialogs
{
    /// <summary>
    /// ErrorReportDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ErrorReportDialog : UserControl, IDialog, INotifyPropertyChanged
    {
        private readonly ErrorTraceReport _errorTraceReport;
        /// <summary>
        /// Exposed through ButtonWidth with change notification; starts at 90.
        /// </summary>
        private double buttonWidth = 90;

        public event EventHandler<bool>? DialogEnded;
        public event PropertyChangedEventHandler? PropertyChanged;

        public double ButtonWidth
        {
            get => buttonWidth;
            set
            {
                buttonWidth = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ButtonWidth)));
            }
        }

        public bool DialogResult => false;

        public ErrorReportDialog(ErrorTraceReport report)
        {
            _errorTraceReport = report;

            InitializeComponent();

            updateErrorReportUI();
        }

        /// <summary>
        /// Runs once from the constructor after InitializeComponent, because it writes to named
        /// elements created there.
        /// </summary>
        private void updateErrorReportUI()
        {
            if (string.IsNullOrEmpty(_errorTraceReport.Error.Link))
            {
                btnOpenLink.Visibility = Visibility.Collapsed;
            }

            var sb = new StringBuilder();
            sb.AppendLine("Time: " + _errorTraceReport.Time.ToString("s"));
            sb.AppendLine("Context: " + _errorTraceReport.Error.ErrorContext);
            sb.AppendLine("TraceId: " + _errorTraceReport.TraceId);
            sb.AppendLine("AppName: " + _errorTraceReport.AppName);
            sb.AppendLine("AppVersion: " + _errorTraceReport.AppVersion);
            sb.AppendLine("ErrorId: " + _errorTraceReport.Error.Id);
            sb.AppendLine();
            sb.AppendLine(_errorTraceReport.Error.ErrorLog);

            lbTitle.Text = _errorTraceReport.Error.Message;
            tbLog.AppendText(sb.ToString());

            // Each lambda captures its own solution, because the foreach variable is fresh per
            // iteration, so every button runs its matching solution against this report's error.
            foreach (var solution in _errorTraceReport.Error.Solutions)
            {
                var btn = new Button();
                btn.Content = solution.Name;
                btn.Click += (s, e) =>
                {
                    solution.Execute(_errorTraceReport.Error, default);
                };
                stkBtns.Children.Add(btn);
            }

            // NaN is WPF's Auto width, so once the panel holds four or more children the width no
            // longer stays fixed at 90.
            if (stkBtns.Children.Count >= 4)
            {
                ButtonWidth = Double.NaN;
            }
        }

        private void btnOpenLink_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_errorTraceReport.Error.Link))
            {
                ShellUtils.OpenUrl(_errorTraceReport.Error.Link);
            }
        }

        /// <summary>
        /// Retries up to ten times when the clipboard call throws COMException, sleeping 100 ms on
        /// the UI thread after each failure. If all ten attempts fail, the loop gives up silently
        /// after about one second; a success breaks out at once.
        /// </summary>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    Clipboard.SetText(tbLog.Text);
                }
                catch (COMException)
                {
                    Thread.Sleep(100);
                    continue;
                }

                break;
            }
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

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogEnded?.Invoke(this, DialogResult);
        }
    }
}
