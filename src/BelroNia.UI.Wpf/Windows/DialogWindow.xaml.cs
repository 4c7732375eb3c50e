/*
 * Hosts an IDialog in its own window and ties the window's lifetime to the dialog's. The static
 * ShowDialog shows the window, disables the owner and links the two ends. Closing the window asks
 * the dialog to close, and the dialog ending re-enables the owner and closes the window.
 */
using BelroNia.UI.Wpf.Dialogs;
using System.Windows;
using System.Windows.Input;

namespace BelroNia.UI.Wpf.Windows;
/// <summary>
/// DialogWindow.xaml에 대한 상호 작용 논리
/// </summary>
public partial class DialogWindow : Window
{
    public DialogWindow()
    {
        InitializeComponent();
    }

    public void SetDialog(IDialog dialog)
    {
        // Only dialogs that are FrameworkElements are placed in the content host; any other dialog
        // leaves the window empty.
        if (dialog is FrameworkElement element)
        {
            ct.Content = dialog;
        }
    }

    public static void ShowDialog(IDialog dialog, Window? parent)
    {
        bool isEnded = false;
        var d = new DialogWindow();
        d.Owner = parent;
        d.SetDialog(dialog);

        d.Show();
        if (parent != null)
        {
            parent.IsEnabled = false;
        }
        
        d.Closed += (_, _) =>
        {
            // When DialogEnded has already run and closed this window, isEnded is true, so the
            // finished dialog is not asked to close a second time.
            if(!isEnded)
            {
                dialog.CloseDialog();
            }
        };

        dialog.DialogEnded += (_, result) =>
        {
            isEnded = true;
            if (parent != null)
            {
                parent.IsEnabled = true;
            }
                
            if (d.IsLoaded)
            {
                d.Close();
            }
        };
    }

    private void Rectangle_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            DragMove();
        }
    }
}
