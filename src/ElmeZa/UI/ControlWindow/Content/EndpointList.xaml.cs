using System;
using System.Windows;
using System.Windows.Controls;
using WindowConstantDefinition;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.UserControls;

namespace ElmeZa.UI.ControlWindow.Content
{
    /// <summary>
    /// EndpointList.xaml 的互動邏輯
    /// </summary>
    public partial class EndpointList : UserControl, IUsrCtrlProperty
    {
        public EndpointList()
        {
            InitializeComponent();
            this.Name = "EndpointList";
        }

        /// <summary>
        /// Called when the device list changed, so the rows are built again.
        /// </summary>
        void IUsrCtrlProperty.UpdateUI()
        {
            Console.WriteLine("{0}: UpdateUI()", this.GetType().ToString());
            this.Dispatcher.Invoke(() => { UpdateUI(); });
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateUI();
        }

        /// <summary>
        /// One row per audio endpoint; its check box shows and hides the endpoint's console.
        /// </summary>
        private void UpdateUI()
        {
            Panel_Endpoints.Children.Clear();
            foreach (JackDeviceInfo devInfo in DriverInstance.getInstance().GetDeviceList())
            {
                Panel_Endpoints.Children.Add(new EndpointListButtonControl(devInfo));
            }
        }
    }
}
