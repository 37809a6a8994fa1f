/*
 * Flashes a chosen firmware file to one connected device. The constructor picks the target device
 * once, from the IC type it is given. Browse stores the file path and enables Update only if a
 * device was found. Update then runs FirmwareUpdater.Update on a worker thread and reports
 * progress and the result back on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using Zalrerel;
using Zalrerel.FirmwareUpdateSDK;

namespace ElmeZa.UI.ControlWindow.Content
{
    /// <summary>
    /// FirmwareUpdate.xaml 的互動邏輯
    /// </summary>
    public partial class FirmwareUpdate : UserControl
    {
        /// <summary>
        /// Models updated through the CM2206 path, by USB VID and PID.
        /// </summary>
        public static readonly Dictionary<(int vid, int pid), string> ModelMap = new Dictionary<(int vid, int pid), string>
        {
            { (0x0D8C, 0x0337), "CMA196" },
        };

        private CmFirmwareIC _firmwareIC;
        private JackDeviceInfo _devInfo;
        private string _firmwarePath;

        /// <summary>
        /// The device is found as Information chose the IC: by the saved VID/PID for CM2025, by
        /// the model map for CM2206.
        /// </summary>
        public FirmwareUpdate(CmFirmwareIC firmwareIC)
        {
            InitializeComponent();
            this.Name = "FirmwareUpdate";
            _firmwareIC = firmwareIC;

            int vid = DriverInstance.getInstance().LoadFWUpdateVid();
            int pid = DriverInstance.getInstance().LoadFWUpdatePid();
            // Find returns the first matching device, or null when none matches, which leaves the
            // label empty and Update disabled.
            _devInfo = DriverInstance.getInstance().GetDeviceList().Find(x => firmwareIC == CmFirmwareIC.CFI_CM2025
                ? x.usbVendorID == vid && x.usbProductID == pid
                : ModelMap.ContainsKey((x.usbVendorID, x.usbProductID)));
            Label_DeviceName.Content = _devInfo?.controllerDisplayName;
        }

        private void Button_Browse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog()
            {
                Filter = "Firmware (*.bin)|*.bin|All files (*.*)|*.*",
                CheckFileExists = true,
            };
            if (dialog.ShowDialog() == true)
            {
                _firmwarePath = dialog.FileName;
                Label_FirmwareFile.Content = Path.GetFileName(_firmwarePath);
                // Update can only be clicked after a file is chosen and a device exists, so the
                // click handler reads _devInfo and _firmwarePath without null checks.
                Button_Update.IsEnabled = _devInfo != null;
            }
        }

        /// <summary>
        /// The update runs off the UI thread; its progress and result come back through the
        /// dispatcher.
        /// </summary>
        private async void Button_Update_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons stay off while flashing. Only Browse is turned back on afterwards, so a
            // new file must be chosen before the next update.
            Button_Update.IsEnabled = false;
            Button_Browse.IsEnabled = false;
            Label_Result.Content = string.Empty;

            int vid = _devInfo.usbVendorID;
            int pid = _devInfo.usbProductID;
            XearSDK.CmErr err = XearSDK.CmErr.CE_OK;
            // err is written inside the worker lambda and read after the await. Progress uses
            // BeginInvoke, so the worker never waits on the UI thread.
            bool isDone = await Task.Run(() => FirmwareUpdater.Update(_firmwareIC, vid, pid, _firmwarePath,
                percent => Dispatcher.BeginInvoke(new Action(() => ProgressBar_Update.Value = percent)), out err));

            Label_Result.Content = isDone ? FindResource("Label_FWUpdateDone") : $"{FindResource("Label_FWUpdateFailed")} ({err})";
            Button_Browse.IsEnabled = true;
        }
    }
}
