/*
 * A checkbox row for one jack device in the device list. Its starting checked state comes from the
 * main window's endpoint console for the same endpoint UID. Clicking it asks the main window to
 * show or hide that device. The name fields are bound through DataContext set to the control
 * itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.UserControls.EndpointControl;

namespace ElmeZa.UI.UserControls
{
    /// <summary>
    /// EndpointListButtonControl.xaml 的交互逻辑
    /// </summary>
    public partial class EndpointListButtonControl : UserControl
    {
        JackDeviceInfo _devInfo;
        public string displayName { get; set; }
        public string controllerDisplayName { get; set; }
        public bool IsAdded { get; set; }
        /// <summary>
        /// The cast throws InvalidCastException if the application's main window is not a
        /// MainWindow.
        /// </summary>
        MainWindow MW => (MainWindow)Application.Current.MainWindow;
        public EndpointListButtonControl(JackDeviceInfo devInfo)
        {
            InitializeComponent();
            this.DataContext = this;

            this.Margin = new Thickness(5, 5, 5, 5);
            _devInfo = devInfo;
            displayName = devInfo.displayName;
            controllerDisplayName = devInfo.controllerDisplayName;
            
            // check is IsAdded by lookup EndpointConsole
            EndpointConsole item = MW.GetEndpointConsole(_devInfo.audEndptUID);
            // Without a console for this endpoint, IsAdded stays at its default of false.
            if (item!=null)
            {
                IsAdded = item.isShow;
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void CheckBox_IsAdded_Click(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine($"EndpointListButtonControl: {displayName} Clicked, {CheckBox_IsAdded.IsChecked.ToString()}");

            // Forwards the new checked state and this device's endpoint UID to the main window's
            // ShowDevice.
            if (CheckBox_IsAdded.IsChecked.Value)
                MW.ShowDevice(true, _devInfo.audEndptUID);
            else
                MW.ShowDevice(false, _devInfo.audEndptUID);
        }
    } // end of class EndpointListButtonControl
}
