/*
 * Builds a message dialog in two forms through factory methods: an alert shows only the first
 * button, and a confirm shows both buttons with captions the caller supplies. Each way of ending
 * it, whether a button click or CloseDialog, stores a result and raises DialogEnded with that same
 * value, so the host learns the outcome from the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BelroNia.UI.Wpf.Dialogs
{
    public partial class AlertDialog : UserControl, IDialog
    {
        /// <summary>
        /// Collapsing btn2 leaves one acknowledging button, so the only click path sets
        /// DialogResult to true.
        /// </summary>
        public static AlertDialog CreateAlert(string message)
        {
            var dialog = new AlertDialog()
            {
                lbMessage = { Text = message },
            };
            dialog.btn1.Content = "확인";
            dialog.btn1.Visibility = Visibility.Visible;
            dialog.btn2.Visibility = Visibility.Collapsed;
            return dialog;
        }

        public static AlertDialog CreateConfirm(string message, string yes = "네", string no = "아니요")
        {
            var dialog = new AlertDialog()
            {
                lbMessage = { Text = message }
            };
            dialog.btn1.Content = yes;
            dialog.btn1.Visibility = Visibility.Visible;
            dialog.btn2.Content = no;
            dialog.btn2.Visibility = Visibility.Visible;
            return dialog;
        }

        /// <summary>
        /// DialogEnded(object? sender, bool e) - e: DialogResult
        /// </summary>
        public event EventHandler<bool>? DialogEnded;

        public bool DialogResult { get; private set; }

        /// <summary>
        /// Private, so instances come only from the two factories, which set the button captions
        /// and visibility.
        /// </summary>
        private AlertDialog()
        {
            InitializeComponent();
        }

        public void StartDialog()
        {

        }

        public void CloseDialog()
        {
            DialogResult = false;
            DialogEnded?.Invoke(this, DialogResult);
        }

        private void btn1_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            DialogEnded?.Invoke(this, DialogResult);
        }

        private void btn2_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            DialogEnded?.Invoke(this, DialogResult);
        }
    }
}
