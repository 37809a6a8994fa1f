/*
 * Provides the master volume slider and readout for one endpoint. UpdateUI reads
 * VolumeLevelScalar, which runs from 0 to 1, into the 0–100 slider. The readout shows either a
 * whole percent or the SDK's VolumeLevel in dB, depending on the unit checkbox. Moving the slider
 * writes the scalar back and refreshes the readout, and a value below 0.01 also raises
 * VolMinimizeTriggered. Control updates are posted through the dispatcher.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using static Zalrerel.XearSDK;

namespace ElmeZa.UI.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// Interaction logic for PanelVolume.xaml
    /// </summary>
    public partial class PanelVolume : UserControl
    {
        Guid _endpointUID;

        public PanelVolume( Guid endpointUID)
        {
            InitializeComponent();
            _endpointUID = endpointUID;
        }
        

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateUI();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        public void ShowGamingBorder(bool show)
        {
            Border_IsCMDevice.Visibility = show ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Raised on every slider change whose new value is below 0.01, which is effectively 0 on
        /// the slider's 0–100 scale.
        /// </summary>
        public event EventHandler VolMinimizeTriggered;

        public void UpdateUI()
        {
            Console.WriteLine("RefreshMasterVolume(): {0}", _endpointUID);

            // Channel -1 asks for the master value. CheckBox_UnitChange is read directly here, and
            // WPF controls refuse access from other threads, so UpdateUI must run on the UI
            // thread.
            if (GetProperty(_endpointUID, "VolumeLevelScalar", out float[] outDatFloat, out CmErr err, new[] { -1 }))
            {
                if (CheckBox_UnitChange.IsChecked == true)
                {
                    if (GetProperty(_endpointUID, "VolumeLevel", out float[] outDatFloat2, out err, new[] { -1 }))
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Setting the slider raises Slider_MasterVolume_ValueChanged, which
                            // passes the value back to the SDK through SetVolume.
                            Slider_MasterVolume.Value = outDatFloat[0] * 100;
                            // The dB value is rounded to one decimal place, so -12.345 shows as
                            // "-12.3".
                            Label_VolumeLevel.Content = string.Format("{0:F1}", Math.Round(outDatFloat2[0], 1));
                        }));
                    }
                    else
                    {
                        Console.WriteLine("Get VolumeLevel Failed.");
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Slider_MasterVolume.Value = outDatFloat[0] * 100;
                        }));
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Slider_MasterVolume.Value = outDatFloat[0] * 100;
                        // The percent text is read back from the slider, so a scalar of 0.537
                        // gives 53.7 and shows "54".
                        Label_VolumeLevel.Content = Convert.ToInt32(Slider_MasterVolume.Value).ToString();
                    }));
                }
            }
            else
            {
                Console.WriteLine("Get VolumeLevel Failed.");
            }
        }

        private void CheckBox_UnitChange_Click(object sender, RoutedEventArgs e)
        {
            // Checked means dB and unchecked means percent; the dB branch changes nothing when the
            // VolumeLevel read fails.
            if ((sender as CheckBox).IsChecked == true)   //dB
            {
                if (GetProperty(_endpointUID, "VolumeLevel", out float[] outDatFloat, out CmErr err, new[] { -1 }))
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Label_Percentage.Content = "dB";
                        Label_VolumeLevel.Content = string.Format("{0:F1}", Math.Round(outDatFloat[0], 1));
                        // The dB text uses size 16 and the shorter percent text uses size 22.
                        Label_VolumeLevel.FontSize = 16;
                    }));
                }
            }
            else    //%
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Label_Percentage.Content = "%";
                    Label_VolumeLevel.Content = Convert.ToInt32(Slider_MasterVolume.Value).ToString();
                    Label_VolumeLevel.FontSize = 22;
                }));
            }
        }

        private void Slider_MasterVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value on its 0–100 scale is passed on, and SetVolume divides it by 100.
            SetVolume(-1, (float)e.NewValue);
           
            if( e.NewValue < 0.01 )
            {
                VolMinimizeTriggered?.Invoke(this, EventArgs.Empty);
            }
        }

        private void SetVolume( int channel, float VolumeScalar )
        {
            CmErr err;
            // Channel -1 targets the master volume, and a slider value of 75 writes 0.75. In dB
            // mode, the level is read again after the write so the readout shows what the SDK now
            // reports.
            Zalrerel.XearSDK.SetProperty(_endpointUID, "VolumeLevelScalar", new ChannelVolume() { Channel = channel, Volume = (VolumeScalar / 100.0f) }, out err);
            if (CheckBox_UnitChange.IsChecked == true)//dB
            {
                if (Zalrerel.XearSDK.GetProperty(_endpointUID, "VolumeLevel", out float[] outDatFloat, out err, new[] { -1 }))
                {
                    Console.WriteLine("dB value: {0}", outDatFloat[0]);
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Label_VolumeLevel.Content = string.Format("{0:F1}", Math.Round(outDatFloat[0], 1));
                    }));
                }
            }
            else   //%
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Label_VolumeLevel.Content = Convert.ToInt32(Slider_MasterVolume.Value).ToString();
                }));
            }

        }        
    }
}
