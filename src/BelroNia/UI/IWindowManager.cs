/*
 * Declares how windows are added, closed and swapped, and how a function is run through Invoke for
 * its result.
 */
namespace BelroNia.UI;

public interface IWindowManager
{
    void AddWindow(IWindow window);
    void CloseAllSubWindows();
    void CloseWindow(IWindow window);
    IWindow GetMainWindow();
    void SwitchMainWindow(IWindow newWindow);
    Task<T> Invoke<T>(Func<T> action);
}
