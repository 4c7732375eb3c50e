/*
 * Side-navigation button whose grid background and icon colour follow three visual states:
 * selected, hovered and normal. Changing IsSelected repaints both through onSelected. The mouse
 * handlers only swap the background, and they leave it alone while the button is selected. The
 * per-state brushes and colours are plain dependency properties with no change callbacks, so a
 * change to them takes effect only at the next state change.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace BelroNia.UI.Wpf.Controls
{
    /// <summary>
    /// SideButton.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SideButton : UserControl
    {
        public static DependencyProperty UriSourceProperty = DependencyProperty.Register(
            nameof(UriSource), typeof(Uri), typeof(SideButton));

        public Uri? UriSource
        {
            get => (Uri)GetValue(UriSourceProperty);
            set => SetValue(UriSourceProperty, value);
        }

        public static DependencyProperty ForegroundColorProperty = DependencyProperty.Register(
            nameof(ForegroundColor), typeof(Color), typeof(SideButton));

        /// <summary>
        /// Icon colour for the normal and hovered states; SelectedIconColor replaces it while the
        /// button is selected.
        /// </summary>
        public Color ForegroundColor
        {
            get => (Color)GetValue(ForegroundColorProperty);
            set => SetValue(ForegroundColorProperty, value);
        }

        public static readonly DependencyProperty MouseOverBackgroundProperty =
            DependencyProperty.Register(nameof(MouseOverBackground), typeof(Brush), typeof(SideButton));

        public Brush MouseOverBackground
        {
            get => (Brush)GetValue(MouseOverBackgroundProperty);
            set => SetValue(MouseOverBackgroundProperty, value);
        }

        public static readonly DependencyProperty SelectedBackgroundProperty =
            DependencyProperty.Register(nameof(SelectedBackground), typeof(Brush), typeof(SideButton));

        public Brush SelectedBackground
        {
            get => (Brush)GetValue(SelectedBackgroundProperty);
            set => SetValue(SelectedBackgroundProperty, value);
        }

        public static readonly DependencyProperty SelectedIconColorProperty =
            DependencyProperty.Register(nameof(SelectedIconColor), typeof(Color), typeof(SideButton));

        public Color SelectedIconColor
        {
            get => (Color)GetValue(SelectedIconColorProperty);
            set => SetValue(SelectedIconColorProperty, value);
        }

        /// <summary>
        /// Defaults to false, so onSelected runs only after the value actually changes, as when the
        /// settings dialog deselects every side button and then selects one.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            nameof(IsSelected), typeof(bool), typeof(SideButton),
            new PropertyMetadata(false, onSelected));

        /// <summary>
        /// Picks the state in priority order: selected wins over hover, and hover wins over normal.
        /// Example: deselecting a button while the pointer is over it gives MouseOverBackground
        /// with ForegroundColor, not the plain Background.
        /// </summary>
        private static void onSelected(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var btn = (SideButton)d;
            if (btn.IsSelected)
            {
                updateGridBackground(btn, btn.SelectedBackground);
                updateIconColor(btn, btn.SelectedIconColor);
            }
            else if (btn.IsMouseOver)
            {
                updateGridBackground(btn, btn.MouseOverBackground);
                updateIconColor(btn, btn.ForegroundColor);
            }
            else
            {
                updateGridBackground(btn, btn.Background);
                updateIconColor(btn, btn.ForegroundColor);
            }
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(SideButton));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Writes to the inner grid rather than the control's own Background, which stays as the
        /// brush used when returning to the normal state.
        /// </summary>
        private static void updateGridBackground(SideButton d, Brush value)
        {
            d.grid.Background = value;
        }

        private static void updateIconColor(SideButton d, Color value)
        {
            d.icon.Color = value;
        }

        public SideButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only the background changes on hover; the icon keeps whatever colour the last onSelected
        /// call set.
        /// </summary>
        private void grid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!IsSelected)
            {
                updateGridBackground(this, MouseOverBackground);
            }
        }

        /// <summary>
        /// Restores the control's own Background, matching the normal branch of onSelected.
        /// </summary>
        private void grid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!IsSelected)
            {
                updateGridBackground(this, Background);
            }
        }
    }
}
