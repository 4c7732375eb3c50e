/*
 * Update prompt window that shows the current and latest versions and, once the user asks to
 * update, a progress bar. Pressing update reveals the progress area and raises UpdateRequested;
 * SetUpdateProgress then takes each progress report. Page, dialog and loading calls do nothing
 * here, and alerts and confirms use plain message boxes.
 */
using BelroNia.ErrorReporter;
using BelroNia.Updater;
using FishSyncClient.Progress;
using System.ComponentModel;
using System.Windows;

namespace BelroNia.UI.Wpf.Windows;

public partial class UpdaterWindow : Window, IWindow
{
    /// <summary>
    /// Always reports the window as open, because the window does not track its own closed state.
    /// </summary>
    public bool IsClosed => false;

    public UpdaterWindow(string currentVersion, string updateVersion)
    {
        InitializeComponent();
        lbCurrentVersion.Content = "현재 버전: " + currentVersion;
        lbLastVersion.Content = "최신 버전: " + updateVersion;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        cvProgress.Visibility = Visibility.Collapsed;
        this.Activate();
    }

    public void SetUpdateProgress(ByteProgress progress)
    {
        pbProgress.Maximum = 100;
        // The ratio is scaled onto a 0 to 100 bar. For a ratio of 0.25 the bar value is 25, and
        // the "p" format turns the same ratio into percentage text.
        pbProgress.Value = progress.GetRatio() * 100;
        lbProgress.Content = progress.GetRatio().ToString("p");
    }

    public event EventHandler? UpdateRequested;

    private void btnUpdate_Click(object sender, RoutedEventArgs e)
    {
        cvProgress.Visibility = Visibility.Visible;
        UpdateRequested?.Invoke(this, EventArgs.Empty);
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
        
    }

    public void SetPage(IPage page)
    {
        
    }

    public void ShowDialog(IDialog dialog)
    {
        
    }

    public void ShowLoading()
    {
        
    }

    public void ClearLoading()
    {
        
    }

    public Task ShowAlert(string message)
    {
        MessageBox.Show(message);
        return Task.CompletedTask;
    }

    public Task<bool> ShowConfirm(string message)
    {
        return Task.FromResult(MessageBox.Show(message, "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.Yes);
    }

    public void CloseWindow()
    {
        Close();
    }
}
