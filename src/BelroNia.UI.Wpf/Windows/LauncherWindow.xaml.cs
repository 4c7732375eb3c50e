/*
 * Main launcher window that hosts one page at a time, a loading overlay, and dialogs shown either
 * in an inline overlay or in a separate DialogWindow. The constructor is private, so the two
 * factory methods are the only way to create it. The wide form keeps the XAML size and uses the
 * inline overlay; the simple form is fixed at 400 by 450 and opens dialogs in their own window.
 * ShowAlert and ShowConfirm wrap ShowDialog and complete when the dialog raises DialogEnded.
 */
using BelroNia.UI.Wpf.Dialogs;
using BelroNia.UI.Wpf.Windows;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Media.Animation;

namespace BelroNia.UI.Wpf.Windows;

public partial class LauncherWindow : Window, IWindow
{
    public static LauncherWindow CreateWideLauncherWindow()
    {
        return new LauncherWindow()
        {
            ShowDialogOnNewWindow = false,
        };
    }
    public static LauncherWindow CreateSimpleLauncherWindow()
    {
        return new LauncherWindow()
        {
            Width = 400,
            Height = 450,
            MinWidth = 400,
            MinHeight = 450,
            ResizeMode = ResizeMode.NoResize,
            ShowDialogOnNewWindow = true,
        };
    }

    public bool ShowDialogOnNewWindow { get; set; }
    public bool IsClosed => isClosed;

    /// <summary>
    /// Starts as true and only becomes false once the window has loaded, so a window that is built
    /// but not yet shown reports itself as closed; it becomes true again as soon as closing begins.
    /// </summary>
    private bool isClosed = true;

    private LauncherWindow()
    {
        InitializeComponent();
    }

    public string AppVersion
    {
        get => tbVersion.Text;
        set => tbVersion.Text = value;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        isClosed = false;
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
        isClosed = true;
    }

    public void SetPage(IPage page)
    {
        // The page gets a reference back to this window before it becomes the displayed content.
        page.Window = this;
        contentPage.Content = page;
        this.Activate();
    }

    public void ShowDialog(IDialog dialog)
    {
        // In separate-window mode, DialogWindow keeps this window disabled until the dialog ends.
        if(ShowDialogOnNewWindow)
        {
            DialogWindow.ShowDialog(dialog, this);
            dialog.StartDialog();
        }
        else
        {
            contentDialog.Content = dialog;
            gridDialog.BeginAnimation(OpacityProperty, new DoubleAnimation(0.0, 1.0, TimeSpan.FromMilliseconds(200)));
            gridDialog.Visibility = Visibility.Visible;
            // The overlay is hidden and emptied only when the dialog ends. The handler is attached
            // before StartDialog, so a dialog that ends right away is still seen.
            dialog.DialogEnded += (_, result) =>
            {
                gridDialog.Visibility = Visibility.Collapsed;
                contentDialog.Content = null;
            };
            dialog.StartDialog();
        }
    }

    public async Task ShowAlert(string message)
    {
        TaskCompletionSource tcs = new TaskCompletionSource();
        var dialog = AlertDialog.CreateAlert(message);
        dialog.DialogEnded += (_, _) =>
        {
            tcs.SetResult();
        };
        ShowDialog(dialog);
        await tcs.Task;
    }

    public async Task<bool> ShowConfirm(string message)
    {
        TaskCompletionSource tcs = new TaskCompletionSource();
        var dialog = AlertDialog.CreateConfirm(message, "네", "아니요");
        dialog.DialogEnded += (_, _) =>
        {
            tcs.SetResult();
        };
        ShowDialog(dialog);
        await tcs.Task;
        // DialogResult is read only after DialogEnded has fired, so it reflects which of the yes
        // and no buttons ended the dialog.
        return dialog.DialogResult;
    }

    public void ShowLoading()
    {
        gridLoading.Visibility = Visibility.Visible;
    }

    public void ClearLoading()
    {
        gridLoading.Visibility = Visibility.Collapsed;
    }

    public void CloseWindow()
    {
        Close();
    }
}
