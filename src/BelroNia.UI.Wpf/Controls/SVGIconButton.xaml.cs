/*
 * Shows an image produced by converting UriSource through SvgIconConverterExtension, optionally
 * recoloured by Color. Both dependency properties share one change callback that rebuilds the
 * image. The constructor also builds it once, so the control is drawn even when neither property
 * is ever set.
 */
using SVGImage.SVG;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelroNia.UI.Wpf.Controls
{
    /// <summary>
    /// SVGIconButton.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SVGIconButton : UserControl
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            nameof(Color), typeof(Color?), typeof(SVGIconButton), new PropertyMetadata(null, onPropertyChanged));

        public Color? Color
        {
            get => (Color?)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public static readonly DependencyProperty UriSourceProperty = DependencyProperty.Register(
            nameof(UriSource), typeof(Uri), typeof(SVGIconButton), new PropertyMetadata(null, onPropertyChanged));

        public Uri? UriSource
        {
            get => (Uri?)GetValue(UriSourceProperty);
            set => SetValue(UriSourceProperty, value);
        }

        /// <summary>
        /// Shared by both properties; the as-cast makes the call do nothing for any other sender
        /// type.
        /// </summary>
        private static void onPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var btn = sender as SVGIconButton;
            btn?.update();
        }

        public SVGIconButton()
        {
            InitializeComponent();

            update();
        }

        /// <summary>
        /// A new converter is created on each call, so the current Color and App.AppName are the
        /// ones applied; a conversion result that is not an ImageSource becomes null and clears the
        /// shown image.
        /// </summary>
        private void update()
        {
            var conv = new SvgIconConverterExtension();
            conv.AppName = App.AppName;
            conv.OverrideColor = Color;

            var img = conv.Convert(UriSource, typeof(ImageSource), null, System.Globalization.CultureInfo.InvariantCulture) as ImageSource;
            this.img.Source = img;
        }
    }
}
