/*
 * Asks the user to confirm a deletion and reports the answer through one event: OK raises
 * Confirmed with true, Cancel with false.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TordaVan.UserControls.GlobalProfile
{
    /// <summary>
    /// DeletePopupControl.xaml 的互動邏輯
    /// </summary>
    public partial class DeletePopupControl : UserControl
    {
        /// <summary>
        /// The owner of the popup subscribes to this event and decides what each answer does; with
        /// no subscriber, a click has no effect.
        /// </summary>
        public event EventHandler<bool> Confirmed;

        public DeletePopupControl()
        {
            this.InitializeComponent();
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            this.Confirmed?.Invoke(this, true);
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Confirmed?.Invoke(this, false);
        }
    }
}
