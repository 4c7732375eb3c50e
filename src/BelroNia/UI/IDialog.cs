namespace BelroNia.UI;

/// <summary>
/// A dialog that is started and closed and reports its bool result through DialogEnded.
/// </summary>
public interface IDialog
{
    bool DialogResult { get; }
    event EventHandler<bool>? DialogEnded;
    void StartDialog();
    void CloseDialog();
}
