/*
 * Shows an error text in a popup. Callers set ErrorMsg first and then call RefreshMsg.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ElmeZa.UI.UserControls.GlobalProfile
{
    /// <summary>
    /// ErrorPopupControl.xaml 的互動邏輯
    /// </summary>
    public partial class ErrorPopupControl : UserControl
    {
        public String ErrorMsg;

        public ErrorPopupControl()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        /// <summary>
        /// ErrorMsg is read when the queued action runs, not when RefreshMsg is called, so the last
        /// value assigned before then is shown.
        /// </summary>
        public void RefreshMsg()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Label_AddError.Content = ErrorMsg;
            }));
        }

    }
}
