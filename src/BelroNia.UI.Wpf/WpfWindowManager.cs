/*
 * Tracks open WPF windows and which one is main, and stops the host application when the last
 * tracked window starts closing. Windows join the list through AddWindow or SwitchMainWindow and
 * leave it through their Closing event or CloseWindow. The main window starts as a window-less
 * VirtualWpfWindow.
 */
using BelroNia.UI.Wpf.Windows;
using Microsoft.Extensions.Hosting;
using System.ComponentModel;
using System.Windows;

namespace BelroNia.UI.Wpf;

public class WpfWindowManager : IWindowManager
{
    private readonly IHostApplicationLifetime _lifetime;

    private List<IWindow> _windows = new List<IWindow>();
    private IWindow _mainWindow = new VirtualWpfWindow();

    public WpfWindowManager(IHostApplicationLifetime lifetime)
    {
        _lifetime = lifetime;
    }

    public void AddWindow(IWindow window)
    {
        if (window is Window wpfWindow)
        {
            wpfWindow.Closing += WpfWindow_Closing;
            _windows.Add(window);
        }
        else
        {
            // Only real WPF windows are accepted, because removal from the list depends on their
            // Closing event.
            throw new NotSupportedException();
        }
    }

    private void WpfWindow_Closing(object? sender, CancelEventArgs e)
    {
        if (sender is IWindow window)
        {
            _windows.Remove(window);
            if (!_windows.Any())
            {
                _lifetime.StopApplication();
            }
        }
    }

    public void CloseAllSubWindows()
    {
        // Loops over a copy because each CloseWindow raises Closing, which removes that window
        // from _windows during the loop.
        foreach (var d in _windows.ToList())
        {
            if(d != _mainWindow)
            {
                d.CloseWindow();
            }
        }
    }

    public void CloseWindow(IWindow window)
    {
        window.CloseWindow();
        _windows.Remove(window);
    }

    public IWindow GetMainWindow()
    {
        return _mainWindow;
    }

    public void SwitchMainWindow(IWindow newWindow)
    {
        // The new window is added before the old one closes, so the list never becomes empty in
        // between and the application keeps running.
        AddWindow(newWindow);

        var oldWindow = _mainWindow;
        _mainWindow = newWindow;

        if(oldWindow != null)
        {
            CloseWindow(oldWindow);
        }
    }

    public async Task<T> Invoke<T>(Func<T> action)
    {
        // Runs the function on the UI dispatcher thread and hands its return value back to the
        // awaiting caller.
        return await Application.Current.Dispatcher.InvokeAsync(action);
    }
}
