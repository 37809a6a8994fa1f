/*
 * Keeps a left/right balance slider in step with an audio endpoint's per-channel volumes through
 * the XearSDK. Balance is an integer where 10 is centre. Lower values lower the odd-numbered
 * channels, higher values lower the even-numbered ones, and a value of 20 puts the right label at
 * 100%. On load, UpdateUI reads channels 0 and 1 back from the device and turns their ratio into a
 * balance. Every assignment to BalanceValue, whether it comes from that read, the slider or a
 * reset, rewrites all channel volumes from one base volume and then updates the icon and the
 * percentage labels.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using ElmeZa.UI.Helpers;
using static Zalrerel.XearSDK;

namespace ElmeZa.UI.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// PanelBalance.xaml 的互動邏輯
    /// </summary>
    public partial class PanelBalance : UserControl
    {
        /// <summary>
        /// Number of channels on the endpoint; one or fewer disables the panel and makes UpdateUI
        /// skip the device read.
        /// </summary>
        private int _channelCount = 0;
        private Guid _endpointUID;
        /// <summary>
        /// Backing value of BalanceValue; writing this field directly, as the constructor does,
        /// sends nothing to the device.
        /// </summary>
        private int _balanceValue = 0;

        /// <summary>
        /// Last icon state shown; RefreshBalanceIcon compares against it so the image is only
        /// replaced when the side changes.
        /// </summary>
        private BalanceStatus _balanceStatus = BalanceStatus.BS_Center;

        public void ShowGamingBorder(bool show)
        {
            // Hidden rather than Collapsed keeps the border's layout space while it is not shown.
            Border_IsCMDevice.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Every set pushes volumes to the device first and then updates the icon and labels, even
        /// when the value is unchanged.
        /// </summary>
        private int BalanceValue
        {
            get => _balanceValue;
            set 
            { 
                _balanceValue = value;
                OnBalanceChanged();
                if (_balanceValue == 10)
                {
                    RefreshBalanceIcon(BalanceStatus.BS_Center);
                }
                else if (_balanceValue < 10)
                {
                    RefreshBalanceIcon(BalanceStatus.BS_Left);
                }
                else if (_balanceValue > 10)
                {
                    RefreshBalanceIcon(BalanceStatus.BS_Right);
                }

                // Each step is 5%, so a value of 14 gives a right label of 70% and a left label of
                // 30%.
                int scale = _balanceValue * 5;
                string Balance_RValue = string.Format("{0}%", scale);
                string Balance_LValue = string.Format("{0}%", 100 - scale);

                // Queued on the UI thread, so the labels change whichever thread ran the setter.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Label_BalanceValueL.Content = Balance_LValue;
                    this.Label_BalanceValueR.Content = Balance_RValue;
                }));
            }
        }

        public PanelBalance(int channelCount, Guid endpointUID)
        {
            InitializeComponent();
            _channelCount = channelCount;
            _endpointUID = endpointUID;
            // Starts centred without going through BalanceValue, so constructing the panel writes
            // nothing through the SDK.
            _balanceValue = 10;
            _balanceStatus = BalanceStatus.BS_Center;
        }


        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            InitBalancePanel();
            // UpdateUI runs before the slider is set so the slider shows the balance read from the
            // device; setting the slider fires Slider_Balance_ValueChanged only if its value
            // changes, which then writes that same balance again.
            UpdateUI();
            Slider_Balance.Value = _balanceValue;
        }

        private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            
        }

        public void UpdateUI()
        {
            // With a single channel there is no pair to compare, so the balance keeps its current
            // value.
            if (_channelCount > 1)
            {
                float[] leftRightVol = new float[2];
                for (int i = 0; i < 2; i++)
                {
                    
                    // Indexes 0 and 1 are treated as left and right, matching OnBalanceChanged,
                    // which lowers channel 0 for balances above 10.
                    Zalrerel.XearSDK.GetProperty(
                        _endpointUID,
                        "VolumeLevelScalar",
                        out float[] volumeOut,
                        out CmErr property_err,
                        new int[] { i });
                    leftRightVol[i] = volumeOut[0];
                }
                // Equal volumes leave the ratio at 0 and the balance goes back to centre.
                double percentage = 0;
                // The smaller volume over the larger gives a ratio from 0 to 1, e.g. left 0.2 and
                // right 0.5 give 0.4.
                if (leftRightVol[0] < leftRightVol[1])
                {
                    percentage = leftRightVol[0] / leftRightVol[1];
                }
                else if(leftRightVol[0] > leftRightVol[1])
                {
                    percentage = leftRightVol[1] / leftRightVol[0];
                }

                // Rounded to the nearest tenth, since the set ratios are tenth steps that float
                // error can leave just below: 0.39999998 --> 0.4, 0.02 --> 0.0
                double percentageTruncate = Math.Round(percentage * 10) / 10;

                //1.0-0.8 =0.2 --> 2
                //1.0-0.0 =1.0 --> 10
                int balanceOffset = (int)Math.Round((1.0 - percentageTruncate) * 10);
                LogHelper.Debug($"balanceOffset: {balanceOffset}");
                // The quieter side sets the direction: a 0.4 ratio gives an offset of 6, and with
                // the left quieter the balance becomes 16, which OnBalanceChanged turns back into
                // a 0.4 factor on channel 0.
                if (leftRightVol[0] < leftRightVol[1])
                {
                    BalanceValue = 10 + balanceOffset;
                }
                else if (leftRightVol[0] > leftRightVol[1])
                {
                    BalanceValue = 10 - balanceOffset;
                }
                else
                {
                    // Also reached when both reads are equal, including both zero, so the balance
                    // returns to 10.
                    BalanceValue = 10;
                }
            }
        }

        private void InitBalancePanel()
        {
            // Same percentage formula as the BalanceValue setter, assigned directly because Loaded
            // already runs on the UI thread.
            int scale = this._balanceValue * 5;
            string Balance_RValue = string.Format("{0}%", scale);
            string Balance_LValue = string.Format("{0}%", 100 - scale);

            Label_BalanceValueL.Content = Balance_LValue;
            Label_BalanceValueR.Content = Balance_RValue;

            //没有双声道，disable
            if (this._channelCount <= 1)
            {
                Grid_Balance.IsEnabled = false;
                // Img_Balance_Disable replaces the icon here; RefreshBalanceIcon swaps it only
                // when the side changes.
                this.Img_Balance_Icon.Source = (ImageSource)this.FindResource("Img_Balance_Disable");
            }
        }

        private void Slider_Balance_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // Convert.ToInt32 rounds a fractional slider position to the nearest integer, with
            // halves going to the even neighbour, before it becomes the balance.
            this.BalanceValue = Convert.ToInt32(e.NewValue);
            LogHelper.Debug(string.Format("Balance Value: {0}", this._balanceValue));
        }

        private void RefreshBalanceIcon(BalanceStatus balanceStatus)
        {
            // Invoke waits until the UI thread has run the check, so _balanceStatus is read and
            // written only on that thread.
            this.Dispatcher.Invoke(new Action(
                delegate
                {
                    // Skips FindResource when the side is unchanged, e.g. moving from 12 to 15
                    // keeps the right icon.
                    if (this._balanceStatus != balanceStatus)
                    {
                        LogHelper.Debug("Balance status changed.");
                        this._balanceStatus = balanceStatus;
                        switch (this._balanceStatus)
                        {
                            // Not reached for the three defined states; it leaves the image as it
                            // was.
                            default:
                                return;
                            case BalanceStatus.BS_Center:
                                this.Img_Balance_Icon.Source = (ImageSource)this.FindResource("Img_Balance_Center");
                                return;
                            case BalanceStatus.BS_Right:
                                this.Img_Balance_Icon.Source = (ImageSource)this.FindResource("Img_Balance_Right");
                                return;
                            case BalanceStatus.BS_Left:
                                this.Img_Balance_Icon.Source = (ImageSource)this.FindResource("Img_Balance_Left");
                                return;
                        }
                    }
                }));
        }

        private enum BalanceStatus
        {
            BS_Center,
            BS_Left,
            BS_Right
        }

        private void OnBalanceChanged()
        {
            LogHelper.Trace("");

            // The read with channel index -1 supplies one base volume. The loop below then sets
            // every channel from 0 to _channelCount - 1 to it, so each call starts from equal
            // channels and the scaling does not build up across calls.
            int channelId = -1;
            Zalrerel.XearSDK.GetProperty(_endpointUID, "VolumeLevelScalar", out float[] volumeOut, out CmErr property_err, new int[] { channelId });
            for (channelId = 0; channelId < this._channelCount; channelId++)
            {
                Zalrerel.XearSDK.SetProperty(
                    this._endpointUID,
                    "VolumeLevelScalar",
                    new ChannelVolume
                    {
                        Channel = channelId,
                        Volume = volumeOut[0]
                    },
                    out property_err);
            }
            // Below centre the odd channels (1, 3, …) are scaled by value/10: a balance of 4 with
            // a base of 0.5 gives 0.2, and a balance of 0 mutes them outright.
            if (this._balanceValue < 10)
            {
                float ratio = 0;
                if(this._balanceValue == 0)
                {
                    volumeOut[0] = 0;
                }
                else
                {
                    ratio = (float)this._balanceValue / 10;
                    volumeOut[0] *= ratio;
                }
                channelId = 1;
                while (channelId < this._channelCount)
                {
                    Zalrerel.XearSDK.SetProperty(
                        this._endpointUID,
                        "VolumeLevelScalar",
                        new ChannelVolume
                        {
                            Channel = channelId,
                            Volume = volumeOut[0]
                        },
                        out property_err);
                    channelId += 2;
                }
            }
            else if (this._balanceValue > 10)
            {
                // Above centre the even channels (0, 2, …) are scaled by (20 - value)/10: a
                // balance of 16 gives 0.4 of the base, and 20 mutes them.
                float ratio = 0;
                if (this._balanceValue == 20)
                {
                    volumeOut[0] = 0;
                }
                else
                {
                    ratio = (float)(20 - this._balanceValue) / 10;
                    volumeOut[0] *= ratio;
                }
                channelId = 0;
                // Same bound as channelId < _channelCount, written another way.
                while (channelId <= this._channelCount - 1)
                {
                    Zalrerel.XearSDK.SetProperty(
                        this._endpointUID,
                        "VolumeLevelScalar",
                        new ChannelVolume
                        {
                            Channel = channelId,
                            Volume = volumeOut[0]
                        },
                        out property_err);
                    channelId += 2;
                }
            }
        }

        public void VolMinimizeTriggered(object sender, EventArgs e)
        {
            LogHelper.Debug(string.Empty);

            // Goes through the slider so the usual ValueChanged path writes equal channel volumes;
            // nothing happens if the slider already shows 10.
            Slider_Balance.Value = 10;
        }
    }
}
