/*
 * Settings page for one audio endpoint, identified by the GUID from the JackDeviceInfo it is built
 * with. On load it probes every channel/bit-depth/sample-rate combination through
 * IsFormatSupported. Supported entries go into the combo as "bit, Hz" text, and FormatTuples keeps
 * the full values with channels. UpdateUI then reads the default-device flags and selects the
 * combo entry matching the endpoint's current default format. A user's selection writes a format
 * only when it differs from the current one, and SetFormat maps the display text back to a tuple.
 * The interface's UpdateUI marshals the refresh onto the control's dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WindowConstantDefinition;
using ElmeZa.UI.Driver.DeviceInfo;
using static Zalrerel.XearSDK;

namespace ElmeZa.UI.ControlWindow.Content
{
	/// <summary>
	/// JackSetting.xaml 的互動邏輯
	/// </summary>
	public partial class JackSetting : UserControl, IUsrCtrlProperty
	{
		/// <summary>
		/// Together with the two arrays below, these give 5 × 3 × 12 = 180 combinations probed on
		/// each load.
		/// </summary>
		private static readonly int[] deviceFormatChannels = { 1, 2, 4, 6, 8 };
		private static readonly int[] deviceFormatBitDepths = { 16, 24, 32 };
		private static readonly int[] deviceFormatSampleRates = { 8000, 11025, 16000, 22050, 44100, 48000, 88200, 96000, 176400, 192000, 352800, 384000 };

		/// <summary>
		/// Passed to every GetProperty and SetProperty call on this page.
		/// </summary>
		private Guid AudioEndpointUID;

        private const string propertyName_DefaultDevice = "DefaultDevice";
        private const string propertyName_IsFormatSupported = "IsFormatSupported";
        private const string propertyName_DefaultFormat = "DefaultFormat";

        /// <summary>
        /// Item1 is the full "channel, bit, Hz" text, and Item2 to Item4 are the channels, depth
        /// and rate, added in the same order as the combo entries.
        /// </summary>
        private List<Tuple<String, int, int, int>> FormatTuples = new List<Tuple<String, int, int, int>>();

		/// <summary>
		/// 硬體參數設定頁面
		/// </summary>
		public JackSetting(JackDeviceInfo devInfo)
		{			
			InitializeComponent();
			this.Name = "JackSetting";

			Label_DeviceName.Content = devInfo.controllerDisplayName;
			Label_FirmwareVer.Content = devInfo.usbRevisionNumber;
			Label_DriverVer.Content = devInfo.driverVersion;
			AudioEndpointUID = (devInfo.audEndptUID);
		}


		/// <summary>
		/// The lambda's UpdateUI call resolves to the private method, not this explicit interface
		/// member; Invoke runs it synchronously on the UI thread.
		/// </summary>
		void IUsrCtrlProperty.UpdateUI()
		{
			Console.WriteLine("{0}: UpdateUI()", this.GetType().ToString());
			this.Dispatcher.Invoke(() => { UpdateUI(); });
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
			RefreshSupportedDeviceFormat();
			UpdateUI();
        }


		private void UpdateUI()
		{
			RefreshDefaultDevice();
			// With no supported formats there is nothing to select, so the current format is not
			// looked up.
			if(Combo_Format.Items.Count != 0)
				RefreshCurrentDeviceFormat();
		}

		/// <summary>
		/// 刷新當前兩個Default device 的選擇
		/// </summary>
		private void RefreshDefaultDevice()
		{
            CmDefaultRole[] roles = new CmDefaultRole[] { CmDefaultRole.CDR_Multimedia, CmDefaultRole.CDR_Communication };

            int[] defaultDeviceFlag;
            CmErr err;

            // The flag array follows the roles array, so index 0 is multimedia and index 1 is
            // communication; if the call fails, both radio buttons keep their state.
            if (GetProperty(AudioEndpointUID, propertyName_DefaultDevice, out defaultDeviceFlag, out err, roles))
            {
                RadioButton_DefaultDevice.IsChecked = (defaultDeviceFlag[0] == 1);
                RadioButton_DefaultCommunicationDevice.IsChecked = (defaultDeviceFlag[1] == 1);
            }
		}

        /// <summary>
        /// 設定Default device。
        /// </summary>
        private void RadioButton_DefaultDevice_Click(object sender, RoutedEventArgs e)
        {
            // The radio button's Tag holds the role's numeric value, converted here to
            // CmDefaultRole.
            var select = (CmDefaultRole)Convert.ToInt32((sender as RadioButton).Tag);

            {
                // Check if setting default device
                int[] defaultDeviceFlag;
                CmErr err;

                // Only the clicked role is queried; when the endpoint already has that role, no
                // set is issued.
                if (GetProperty(AudioEndpointUID, propertyName_DefaultDevice, out defaultDeviceFlag, out err, new CmDefaultRole[] { select }))
                {
                    if (defaultDeviceFlag[0] == 1)
                    {
                        Console.WriteLine("Default device already, Return.");
                        return;
                    }
                }
            }

            // Set Device As Default
            SetProperty(AudioEndpointUID, propertyName_DefaultDevice, select, out var err2);
        }


        private void Combo_Format_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Console.WriteLine("Combo_Format_SelectionChanged");
            // Clearing the items on a reload raises this with nothing selected.
            if (Combo_Format.SelectedItem == null) return;
            AudioFormat currentFormat;
            CmErr err;
            // If the current format cannot be read, nothing is set; otherwise only a selection
            // whose text differs from the current depth and rate triggers SetFormat.
            if (GetProperty(AudioEndpointUID, propertyName_DefaultFormat, out currentFormat, out err))
            {
                if (string.Compare(Combo_Format.SelectedItem.ToString(), string.Format("{0} bit, {1} Hz", currentFormat.BitDepth, currentFormat.SampleRate)) != 0)
                {
                    SetFormat(Combo_Format.SelectedItem.ToString());
                }
                else
                {
                    Console.WriteLine("Format same, Don't set it.");
                }
            }
        }

        /// <summary>
        /// 刷新ComboBox目前支援的取樣頻率
        /// </summary>
        private void RefreshSupportedDeviceFormat()
		{
            // Clearing the items raises SelectionChanged with no item selected, which the guard in
            // that handler ignores.
            Combo_Format.Items.Clear();
            FormatTuples.Clear();

			foreach (int myCh in deviceFormatChannels)
            {
                foreach (int myDep in deviceFormatBitDepths)
                {
                    foreach (int mySR in deviceFormatSampleRates)
                    {
                        AudioFormat format = new AudioFormat()
                        {
                            Channels = myCh,
                            BitDepth = myDep,
                            SampleRate = mySR,
                        };

                        int[] isSupported;
                        CmErr err;
                        if (GetProperty(AudioEndpointUID, propertyName_IsFormatSupported, out isSupported, out err, format))
                        {
                            // A nonzero first element means the endpoint accepts this format.
                            if (isSupported[0] != 0)
                            {
                                String formatStr = string.Format("{0} bit, {1} Hz", format.BitDepth, format.SampleRate);

                                // The shown text leaves out channels, so 2-channel and 6-channel
                                // support at 24 bit, 48000 Hz both add the same "24 bit, 48000 Hz"
                                // entry.
                                Combo_Format.Items.Add(formatStr);

                                formatStr = string.Format("{0} channel, {1} bit, {2} Hz", format.Channels, format.BitDepth, format.SampleRate);

								FormatTuples.Add(new Tuple<String, int, int, int>(formatStr, format.Channels, format.BitDepth, format.SampleRate));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 刷新目前選到的取樣頻率
        /// </summary>
        public void RefreshCurrentDeviceFormat()
		{
			AudioFormat currentFormat;
            CmErr err;

            if (GetProperty(AudioEndpointUID, propertyName_DefaultFormat, out currentFormat, out err))
            {
                foreach (var item in Combo_Format.Items)
                {
                    if (string.Compare(item.ToString(), string.Format("{0} bit, {1} Hz", currentFormat.BitDepth, currentFormat.SampleRate)) == 0)
                    {
                        // Deferred through BeginInvoke; the resulting SelectionChanged compares
                        // equal to the current format and therefore writes nothing back.
                        this.Dispatcher.BeginInvoke(new Action(() => { Combo_Format.SelectedItem = item; }));
                        break;
                    }
                }
            }
		}



        private void SetFormat(string SelDeviceFormat)
        {
            // The endpoint keeps its current channel count when that count supports the chosen
            // depth and rate.
            GetProperty(AudioEndpointUID, propertyName_DefaultFormat, out AudioFormat currentFormat, out CmErr currentErr);
            // Example: current format 2 channels and selection "16 bit, 44100 Hz"; if "2 channel,
            // 16 bit, 44100 Hz" is in FormatTuples, keepChannels is true and 2 channels are kept.
            bool keepChannels = FormatTuples.Exists(t => t.Item2 == currentFormat.Channels && t.Item1.Contains(SelDeviceFormat));
            foreach (var t in FormatTuples)
            {
                // Contains matches the first tuple whose key includes the display text; without
                // the current channel count, channels are iterated from 1 upward, so the lowest
                // supported channel count for that depth and rate is used.
                if (t.Item1.Contains(SelDeviceFormat) && (!keepChannels || t.Item2 == currentFormat.Channels))
                {
                    AudioFormat format = new AudioFormat()
                    {
                        Channels = t.Item2,
                        BitDepth = t.Item3,
                        SampleRate = t.Item4,
                    };
                    CmErr err;

                    SetProperty(AudioEndpointUID, propertyName_DefaultFormat, format, out err);

                    // Only the first matching tuple is applied.
                    break;
                }
            }

        }
    }
}
