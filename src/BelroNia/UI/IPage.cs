namespace BelroNia.UI;

/// <summary>
/// A page shown by a window, which is assigned through the Window property.
/// </summary>
public interface IPage
{
    IWindow? Window { get; set; }
}
