namespace BelroNia.UI;

/// <summary>
/// A window that hosts pages and dialogs, shows a loading overlay, and offers awaitable alert and
/// confirm prompts.
/// </summary>
public interface IWindow
{
    bool IsClosed { get; }
    void SetPage(IPage page);
    void ShowDialog(IDialog dialog);
    void ShowLoading();
    void ClearLoading();
    Task ShowAlert(string message);
    Task<bool> ShowConfirm(string message);
    void CloseWindow();
}
