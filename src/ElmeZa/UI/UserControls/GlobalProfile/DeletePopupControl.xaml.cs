/*
 * Asks the user to confirm a deletion and reports the answer through Confirmed. OK raises it with
 * true and Cancel with false, so one subscriber handles both outcomes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ElmeZa.UI.UserControls.GlobalProfile
{
    /// <summary>
    /// Interaction logic for DeletePopupControl.xaml
    /// </summary>
    public partial class DeletePopupControl : UserControl
    {
        /// <summary>
        /// The popup does not close itself; the subscriber closes it after acting on the answer.
        /// </summary>
        public event EventHandler<bool> Confirmed;

        public DeletePopupControl()
        {
            InitializeComponent();
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            Confirmed?.Invoke(this, true);
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Confirmed?.Invoke(this, false);
        }
    }
}
