/*
 * Shows the battery level and charging state of a HID device whose handle is passed to the
 * constructor. On load, a non-zero handle for which DriverInstance.RequestBattery succeeds makes
 * the content visible and starts a timer that repeats the request. Unloading stops the timer.
 * Levels are shown through UpdateUI, which picks a level image and a charging icon. A failed
 * request, or one particular charging code, switches the panel to its disconnected look through
 * BatteryInfoLost.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// PanelBattery.xaml 的互動邏輯
    /// </summary>
    public partial class PanelBattery : UserControl
    {
        /// <summary>
        /// Device handle; IntPtr.Zero means there is no device, and the panel stays collapsed
        /// without polling.
        /// </summary>
        private IntPtr _hidObj;
        /// <summary>
        /// Last percentage and charging code passed to UpdateUI, read again inside its queued UI
        /// action.
        /// </summary>
        private int _percentage;
        private int _chargingState;

        /// <summary>
        /// A System.Threading timer, so its callback runs on a pool thread rather than the UI
        /// thread.
        /// </summary>
        Timer batteryQueryTimer;

        public PanelBattery(IntPtr hidObj)
        {
            InitializeComponent();

            _hidObj = hidObj;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            bool isShow = false;
            if (_hidObj == IntPtr.Zero)
            {
                isShow = false;
            }
            else
            {
                // The return value only decides visibility and polling; the level itself is shown
                // by UpdateUI.
                if (DriverInstance.getInstance().RequestBattery(_hidObj))
                {
                    isShow = true;
                }
                else
                {
                    isShow = false;
                }
            }
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (isShow)
                {
                    Grid_Content.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    Grid_Content.Visibility = System.Windows.Visibility.Collapsed;
                }
            }));
            // Passing false also stops any timer left from an earlier load.
            resetTimerMonitorBattery(isShow);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops polling so the callback no longer runs after the control is unloaded.
            resetTimerMonitorBattery(false);
        }

        /// <summary>
        /// Stops and releases any existing timer before making a new one, so at most one is kept in
        /// this field; the first callback fires at once, then every updateInterval ms (default 10
        /// s).
        /// </summary>
        private void resetTimerMonitorBattery(bool monitor, int updateInterval = 10 * 1000)
        {
            batteryQueryTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            batteryQueryTimer?.Dispose();
            batteryQueryTimer = null;

            if (monitor)
            {
                batteryQueryTimer = new Timer(
                    new TimerCallback((object obj) =>
                    {
                        // Runs on a timer thread; OnUpdateUI touches controls only through
                        // BatteryInfoLost, which queues its work on the Dispatcher.
                        OnUpdateUI();
                    }), this, 0, updateInterval);
            }
        }



        public void OnUpdateUI()
        {
            Console.WriteLine("OnUpdateUI()");

            // A failed request hides the level and shows the disconnect image; a successful one
            // changes nothing here.
            if (!DriverInstance.getInstance().RequestBattery(_hidObj))
            {
                BatteryInfoLost();
            }
        }

        /// <summary>
        /// Runs on the UI thread, which FindResource needs: EndpointConsole.RefreshPanelBattery
        /// marshals every call.
        /// </summary>
        public void UpdateUI(int percentage, int chargingState)
        {
            LogHelper.Debug(string.Format("{0}: percentage: {1}, chargingState: 0x{2:X2}", _hidObj, percentage, chargingState));

            this._percentage = percentage;
            this._chargingState = chargingState;

            BitmapImage bImage = null;
            // Bands pick the image: 75–100 full, 50–74, 25–49, 5–24, and 0–4 empty. For example,
            // 60 gives Img_BatteryLevel_75, and a value outside 0–100 leaves bImage null, which
            // clears the image.
            if(_percentage <= 100 && this._percentage >= 75)
            {
                bImage = (BitmapImage)this.FindResource("Img_BatteryLevel_100");
            }
            else if(_percentage < 75 && _percentage >= 50)
            {
                bImage = (BitmapImage)this.FindResource("Img_BatteryLevel_75");
            }
            else if (_percentage < 50 && _percentage >= 25)
            {
                bImage = (BitmapImage)this.FindResource("Img_BatteryLevel_50");
            }
            else if (_percentage < 25 && _percentage >= 5)
            {
                bImage = (BitmapImage)this.FindResource("Img_BatteryLevel_25");
            }
            else if (_percentage < 5 && _percentage >= 0)
            {
                bImage = (BitmapImage)this.FindResource("Img_BatteryLevel_00");
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Shows the content even if Loaded collapsed it.
                if (this.Grid_Content.Visibility == Visibility.Collapsed)
                {
                    this.Grid_Content.Visibility = Visibility.Visible;
                }

                //battery level
                Img_Battery.Source = bImage;
                Img_Battery.Visibility = System.Windows.Visibility.Visible;
                //charge level
                Label_Battery.Content = string.Format("{0}%", _percentage);
                Label_Battery.Visibility = System.Windows.Visibility.Visible;
                //charging state
                Img_Battery_Disconnect.Visibility = System.Windows.Visibility.Hidden;
                // Codes 2 and 4 hide the charging icon and 3 shows it; any other code leaves it as
                // it was.
                if (_chargingState == 2 || _chargingState == 4)
                {
                    Img_Battery_State.Visibility = Visibility.Hidden;
                }
                else if (_chargingState == 3)
                {
                    Img_Battery_State.Visibility = Visibility.Visible;
                    Img_Battery_State.Source = (BitmapImage)this.FindResource("Img_BatteryState_Charging");
                }
                else if (_chargingState == 0x1A)
                {
                    // BatteryInfoLost queues a further action, so for this code it runs after the
                    // level and label have just been shown, and hides them again.
                    BatteryInfoLost();
                }
            }));
        }

        private void BatteryInfoLost()
        {
            Console.WriteLine("BatteryInfoLost()");
            // Queued on the Dispatcher because it is called from the timer thread as well as from
            // UpdateUI.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Img_Battery.Visibility = System.Windows.Visibility.Hidden;
                Img_Battery_State.Visibility = Visibility.Hidden;
                Label_Battery.Visibility = Visibility.Hidden;

                Img_Battery_Disconnect.Visibility = System.Windows.Visibility.Visible;
            }));
        }
    }
}
