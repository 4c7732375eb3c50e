/*
 * Window-less IWindow that WpfWindowManager uses as the main window before a real one is set.
 * Alerts and confirms use message boxes, dialogs open in an ownerless DialogWindow, SetPage
 * throws, and CloseWindow only marks the object as closed.
 */
using BelroNia.UI.Wpf.Dialogs;
using System.Windows;

namespace BelroNia.UI.Wpf.Windows;

internal class VirtualWpfWindow : IWindow
{
    public bool IsClosed { get; set; }

    public void ClearLoading()
    {
        
    }

    public void CloseWindow()
    {
        IsClosed = true;
    }

    public void SetPage(IPage page)
    {
        throw new NotSupportedException("WpfWindow does not support to show a page");
    }

    public Task ShowAlert(string message)
    {
        MessageBox.Show(message);
        return Task.CompletedTask;
    }

    public Task<bool> ShowConfirm(string message)
    {
        return Task.FromResult(MessageBox.Show(message, "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes);
    }

    public void ShowDialog(IDialog dialog)
    {
        DialogWindow.ShowDialog(dialog, null);
        dialog.StartDialog();
    }

    public void ShowLoading()
    {
        
    }
}
