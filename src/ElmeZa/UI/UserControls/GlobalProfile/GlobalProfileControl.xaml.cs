using System;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using ElmeZa.UI.UserControls.EndpointControl;

namespace ElmeZa.UI.UserControls.GlobalProfile
{
    /// <summary>
    /// GlobalProfileControl.xaml 的互動邏輯
    /// </summary>
    public partial class GlobalProfileControl : UserControl
    {
        public GlobalProfileControl()
        {
            InitializeComponent();
        }

        public void Refresh()
        {
            RefreshCurrentProfile();
        }


        private void GlobalProfileControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void RefreshCurrentProfile()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The name is read when the queued action runs, not when Refresh is called. A live
                // value that differs from the profile shows "Current" until a profile is applied.
                Label_ProfileName.Content = DriverInstance.getInstance().isProfileChanged ? "Current" : DriverInstance.getInstance().CurrentProfileName;
            }));

        }

        private void Button_Profile_Click(object sender, RoutedEventArgs e)
        {
            // Assumes the application's main window is a MainWindow. With any other window the
            // cast gives null and the next call throws.
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            mainWindow.Button_GlobalProfile_Click(this, e);
        }

        private void Label_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The marquee is switched on only when the label is wider than its fixed 120-wide
            // canvas, and is checked again every time the label size changes.
            Label label = sender as Label;
            Canvas canvas = label.Parent as Canvas;
            if (canvas != null)
                ElmeZa.UI.UserControls.EndpointControl.UIEffect.MarqueeAnimation((label.ActualWidth > canvas.Width), label);
        }
    }
}
