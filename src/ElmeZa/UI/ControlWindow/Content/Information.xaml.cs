/*
 * Fills the About-style panel when it loads. It shows the running assembly's version and the file
 * version of a DLL that sits beside it, and lists the driver's languages. It also decides whether
 * a firmware update is offered. Choosing a language only enables Apply, and Apply passes the
 * choice to the driver and asks the main window to refresh its text. The firmware IC picked during
 * loading is kept in a field and handed to a modal FirmwareUpdate window when the update button is
 * clicked.
 */
using Zalrerel.FirmwareUpdateSDK;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using ElmeZa.UI.ControlWindow;

namespace ElmeZa.UI.ControlWindow.Content
{
    /// <summary>
    /// Information.xaml 的互動邏輯
    /// </summary>
    public partial class Information : UserControl
    {

        /// <summary>
        /// Assigned only in UserControl_Loaded, and only on the branches that make Button_FWUpdate
        /// visible, so the click handler reads the value chosen for the detected device.
        /// </summary>
        private CmFirmwareIC cmFirmwareIC;
        /// <summary>
        /// Casts the application's main window on every access, so it assumes that window is a
        /// MainWindow.
        /// </summary>
        private MainWindow MW
        {
            get { return (MainWindow)Application.Current.MainWindow; }
        }

        public Information()
        {
            InitializeComponent();
            this.Name = "Information";
        }

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			Version appVersion = Assembly.GetExecutingAssembly().GetName().Version;
			// CodeBase is a file URI whose path is escaped, so UnescapeDataString turns sequences
			// such as "%20" back into spaces before the directory is taken.
			Uri UriCodeBase = new Uri(Assembly.GetExecutingAssembly().CodeBase);
			FileVersionInfo fileVersionInfoSDK = FileVersionInfo.GetVersionInfo(Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(UriCodeBase.AbsolutePath.ToString())), "CmXearSDK.dll"));
			// Version parses a dotted numeric string, so the DLL's FileVersion must have that form
			// for this line to succeed.
			Version SDKVersion = new Version(fileVersionInfoSDK.FileVersion);


			Label_APPVersionNumber.Content = appVersion.ToString();
			Label_SDKVersionNumber.Content = SDKVersion.ToString();

			ComboBox_Lang.ItemsSource = Driver.DriverInstance.getInstance().existLanguages;
			ComboBox_Lang.DisplayMemberPath = "Value";
			// Each item is a key/value pair: Value is the shown text, and Key is the language id
			// that is compared with GetCurrentLang and passed to ChangeLanguage.
			ComboBox_Lang.SelectedValuePath = "Key";
			ComboBox_Lang.SelectedValue = Driver.DriverInstance.getInstance().GetCurrentLang();

            bool bShowBtn = false;
            List<Driver.DeviceInfo.JackDeviceInfo> devList = Driver.DriverInstance.getInstance().GetDeviceList();

            int deviceVid = Driver.DriverInstance.getInstance().LoadFWUpdateVid();
            int devicePid = Driver.DriverInstance.getInstance().LoadFWUpdatePid();
            // The saved VID/PID is checked first and takes precedence over the ModelMap lookup
            // below.
            if (devList.Find(x => x.usbVendorID == deviceVid && x.usbProductID == devicePid) != null)
            {
                // saved device
                cmFirmwareIC = CmFirmwareIC.CFI_CM2025;
                bShowBtn = true;
            }
            else
            {
                foreach (var dev in devList)
                {
                    // ModelMap is keyed by a (vendor id, product id) tuple, and the loop stops at
                    // the first connected device found in it.
                    if (FirmwareUpdate.ModelMap.ContainsKey((dev.usbVendorID, dev.usbProductID)))
                    {
                        cmFirmwareIC = CmFirmwareIC.CFI_CM2206;
                        bShowBtn = true;
                        break;
                    }
                }
            }

            // Hidden keeps the button's layout space, whereas Collapsed would not.
            Button_FWUpdate.Visibility = bShowBtn ? Visibility.Visible : Visibility.Hidden;
		}


		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }


        private void ComboBox_Lang_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
            // Apply is enabled only while the selection differs from the driver's current
            // language.
            if (ComboBox_Lang.SelectedValue.Equals(Driver.DriverInstance.getInstance().GetCurrentLang()))
            {
                Button_LangApply.IsEnabled = false;
            }
            else
            {
                Button_LangApply.IsEnabled = true;
            }

        }

        private void Button_LangApply_Click(object sender, RoutedEventArgs e)
        {
            Driver.DriverInstance.getInstance().ChangeLanguage(ComboBox_Lang.SelectedValue.ToString());
            Button_LangApply.IsEnabled = false;
            MW.RefreshLang();
        }

		private void Button_Website_Click(object sender, RoutedEventArgs e)
		{
			Process.Start(new ProcessStartInfo(string.Format("http://{0}", Button_Website.Content)) { UseShellExecute = true });
		}

		private void Button_FWUpdate_Click(object sender, RoutedEventArgs e)
		{
            var owner = Window.GetWindow(this);

            SubWindow subWindow = new SubWindow(new FirmwareUpdate(cmFirmwareIC), false);

			// Centres the dialog over the main window; for example, an 800-wide main window and a
			// 400-wide dialog give an offset of 200.
			double offsetX = (Application.Current.MainWindow.Width - subWindow.Width) / 2;
			double offsetY = (Application.Current.MainWindow.Height - subWindow.Height) / 2;

			subWindow.Left = Application.Current.MainWindow.Left + offsetX;
			subWindow.Top = Application.Current.MainWindow.Top + offsetY;

            // With the owner set, the dialog is modal to this window, and ShowDialog blocks until
            // it closes.
            subWindow.Owner = owner;
			subWindow.ShowDialog();

            subWindow = null;

            // Returns activation and focus to the owning window after the dialog closes.
            owner.Activate();
            owner.Focus();
		}
	}
}
