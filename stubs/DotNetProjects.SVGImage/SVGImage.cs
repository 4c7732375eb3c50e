// Stand-in for the DotNetProjects.SVGImage renderer: a control that can be placed and clicked, drawing nothing.
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Media;

namespace SVGImage.SVG;

public class SVGImage : Control
{
}

public class SvgIconConverterExtension
{
    public string? AppName { get; set; }
    public Color? OverrideColor { get; set; }

    /// <summary>
    /// Always null here; the library's converter gives an image.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => null;
}
