/*
 * Hosts the head-tracking panel for one audio endpoint. Toggles for 3D audio, reverb and
 * orientation write device properties. A 3D viewer shows the device's orientation, a warning
 * appears when driver HID traffic stops, and a button opens the guide window. On load it refreshes
 * the toggles, starts two thread-pool timers, and starts a pipe server whose angle messages are
 * written to the device as yaw, pitch and roll plus 180. The redraw timer reads those same
 * properties back and subtracts 180 for the viewer, so device properties carry the angles from
 * pipe input to display. Unload stops both timers and the pipe server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Zalrerel;
using ElmeZa.UI.ControlWindow;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls.HeadTracking
{
    public partial class HeadTrackingControl : UserControl, IUsrCtrlProperty
    {
        /// <summary>
        /// Holds only the enable and reverb names, added once by InitPropertyNames in the
        /// constructor.
        /// </summary>
        public List<string> propertyNames { get; set; } = new List<string>();

        const string propertyName_HeadTracking_Enable = "HeadTracking_Enable";
        const string propertyName_HeadTracking_Reverb = "HeadTracking_Reverb_Enable";
        const string propertyName_HeadTracking_Yaw = "HeadTracking_OrientationYaw";
        const string propertyName_HeadTracking_Roll = "HeadTracking_OrientationRoll";
        const string propertyName_HeadTracking_Pitch = "HeadTracking_OrientationPitch";
        const string propertyName_HeadTracking_DetectTime = "HeadTracking_AutoReset_DetectTime";
        const string propertyName_HeadTracking_Reset = "HeadTracking_Reset";
        const string propertyName_HeadTracking_Orientation_Enable = "HeadTracking_Orientation_Enable";

        private GuideWindow guideWindow;
        private HeadTrackingPipeServer pipeServer;
        private Guid AudioEndpointUID = Guid.Empty;
        /// <summary>
        /// These are volatile because the UI thread writes them and the redraw timer thread reads
        /// them.
        /// </summary>
        private volatile bool b3DAudioEnable = false;
        private volatile bool bHeadTrackingOrientationEnable = false;

        private Timer checkTimer;
        /// <summary>
        /// The warning's last requested state, so the check timer never reads Visibility off the UI
        /// thread. The warning starts hidden.
        /// </summary>
        private bool bWarningShown = false;
        private Timer redrawTimer;
        private const int intervalRedraw = 40; // ms
        private const int intervalCheckConnect = 1000; // ms

        public HeadTrackingControl(Guid audioEndpointUID)
        {
            InitializeComponent();
            AudioEndpointUID = audioEndpointUID;
            InitPropertyNames();
            // The viewer is a single shared instance, so every HeadTrackingControl hosts the same
            // object.
            windowsFormsHost.Child = ThreeDViewer.getInstance();
        }

        /// <summary>
        /// Events can arrive on any thread, so the whole parse runs on the UI thread through a
        /// blocking Dispatcher.Invoke. Messages are comma-separated, starting with HeadTracking and
        /// a kind. For example, HeadTracking,Angles,10.5,-3,0 sets yaw 10, pitch -3 and roll 0.
        /// Start and stop notices match branches that do nothing.
        /// </summary>
        private void OnPipeMessageReceived(object sender, string message)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                string[] parseString = message.Split(',');
                if (parseString[0] == "HeadTracking" && parseString[1] == "Angles")
                {
                    // An Angles message with fewer than three values goes to statusUpdate instead
                    // of being applied.
                    if (parseString.Length < 5)
                    {
                        statusUpdate(message);
                        return;
                    }
                    try
                    {
                        // Fractions are truncated toward zero, so -12.7 becomes -12. The point is
                        // the decimal separator whatever the system's number format.
                        int yaw = (int)double.Parse(parseString[2], CultureInfo.InvariantCulture);
                        int pitch = (int)double.Parse(parseString[3], CultureInfo.InvariantCulture); 
                        int roll = (int)double.Parse(parseString[4], CultureInfo.InvariantCulture); 
                        SetHeadTrackingangleProperties(yaw, pitch, roll);
                    }
                    catch (Exception)
                    {
                        // All three values are parsed before anything is written, so a bad value
                        // in any position drops the whole set.
                        statusUpdate("Error: message: " + message);
                    }
                }
                else if (parseString[0] == "HeadTracking" && parseString[1] == "Calibration")
                {
                    statusUpdate(message);
                }
                else if (parseString[0] == "HeadTracking" && parseString[1] == "StartSendingData")
                {
                }
                else if (parseString[0] == "HeadTracking" && parseString[1] == "StopSendingData")
                {
                }
                else
                {
                    statusUpdate(message);
                }
            });
        }
        
        /// <summary>
        /// The body is empty, so every status and error message routed here is discarded.
        /// </summary>
        private void statusUpdate(string msg)
        {
        }

        /// <summary>
        /// Each angle is stored shifted by 180. For example, yaw -90 is written as 90 and pitch 45
        /// as 225. The SetProperty results are not checked.
        /// </summary>
        private void SetHeadTrackingangleProperties(int yaw, int pitch, int roll)
        {
            int temp = 0;
            Zalrerel.XearSDK.CmErr lastErr;

            temp = yaw + 180;
            Zalrerel.XearSDK.SetProperty(AudioEndpointUID, propertyName_HeadTracking_Yaw, temp, out lastErr);

            temp = pitch + 180;
            Zalrerel.XearSDK.SetProperty(AudioEndpointUID, propertyName_HeadTracking_Pitch, temp, out lastErr);

            temp = roll + 180;
            Zalrerel.XearSDK.SetProperty(AudioEndpointUID, propertyName_HeadTracking_Roll, temp, out lastErr);
        }

        private void HeadTracking_Loaded(object sender, RoutedEventArgs e)
        {
            // The scale factor comes from the hosting window, which exists once Loaded fires.
            ThreeDViewer.getInstance().UpdateScaleFactor(Window.GetWindow(this));
            RefreshAllControls();
            resetTimerCheck(true, intervalCheckConnect);
            resetTimerRedraw(true, intervalRedraw);
            // Called directly with null arguments, which the method never reads.
            StartPipeServer_Click(null, null);
        }

        private void HeadTracking_Unloaded(object sender, RoutedEventArgs e)
        {
            if (pipeServer != null)
            {
                pipeServer.MessageReceived -= OnPipeMessageReceived;
                pipeServer.Stop();
            }
            resetTimerCheck(false, intervalCheckConnect);
            resetTimerRedraw(false, intervalRedraw);
            StopPipeServer_Click(null, null);
        }

        private void StartPipeServer_Click(object sender, RoutedEventArgs e)
        {
            // These are defaults for any value the driver config leaves unchanged. Only detectTime
            // and isAutoReset are used below.
            double detectTime = 10.0;
            double calibrationGain = 1.0;
            double calibrationThreshold = 3.0;
            double proportionGain = 20.0;
            bool isAutoReset = false;
            DriverInstance.getInstance().LoadRecenterConfig(ref detectTime, ref calibrationGain, ref calibrationThreshold, ref proportionGain, ref isAutoReset);
            // With auto reset off, the device gets a detect time of 0. Otherwise the fraction is
            // dropped, so 10.7 becomes 10.
            if (isAutoReset == false) detectTime = 0;

            int reSetTimeForDevice = (int)detectTime;

            Zalrerel.XearSDK.CmErr lastErr;
            Zalrerel.XearSDK.SetProperty(AudioEndpointUID, propertyName_HeadTracking_DetectTime, reSetTimeForDevice, out lastErr);

            string usbDevicePath;
            // The endpoint path and the USB vendor and product ids are passed to the pipe server's
            // Start.
            Zalrerel.XearSDK.GetProperty(AudioEndpointUID, "EndpointID", out usbDevicePath, out lastErr);
            int vid;
            Zalrerel.XearSDK.GetProperty(AudioEndpointUID, "USBVendorID", out vid, out lastErr);
            int pid;
            Zalrerel.XearSDK.GetProperty(AudioEndpointUID, "USBProductID", out pid, out lastErr);

            // One server object is created and reused. The handler is detached whenever the server
            // is stopped, so re-attaching on each load does not stack handlers.
            if (pipeServer == null) pipeServer = new HeadTrackingPipeServer();
            pipeServer.MessageReceived += OnPipeMessageReceived;
            pipeServer.Start(usbDevicePath, vid, pid);
        }

        private void StopPipeServer_Click(object sender, RoutedEventArgs e)
        {
            if (pipeServer != null)
            {
                pipeServer.MessageReceived -= OnPipeMessageReceived;
                pipeServer.Stop();
            }
        }

        /// <summary>
        /// Each toggle and its mirror flag change only when the read succeeds, so a failed read
        /// keeps the previous state. Only a value of 1 counts as on.
        /// </summary>
        public void RefreshAllControls()
        {
            int xearProperty = 0;
            Zalrerel.XearSDK.CmErr lastErr;
            if(Zalrerel.XearSDK.GetProperty(AudioEndpointUID, propertyName_HeadTracking_Enable, out xearProperty, out lastErr))
            {
                Btn_Enable.IsChecked = (xearProperty == 1 ? true : false);
                b3DAudioEnable = Btn_Enable.IsChecked == true ? true : false;
            }
            if (Zalrerel.XearSDK.GetProperty(AudioEndpointUID, propertyName_HeadTracking_Orientation_Enable, out xearProperty, out lastErr))
            {
                Btn_EnableHeadTracking.IsChecked = (xearProperty == 1 ? true : false);
                bHeadTrackingOrientationEnable = Btn_EnableHeadTracking.IsChecked == true ? true : false;
            }
            int xearPropertyReverb = 0;
            if (Zalrerel.XearSDK.GetProperty(AudioEndpointUID, propertyName_HeadTracking_Reverb, out xearPropertyReverb, out lastErr))
            {
                Btn_EnableReverb.IsChecked = (xearPropertyReverb == 1 ? true : false);
            }
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_HeadTracking_Enable);
            propertyNames.Add(propertyName_HeadTracking_Reverb);
        }

        /// <summary>
        /// Passing false only stops the timer. Passing true starts a new timer that fires at once
        /// and then every interval, on a thread-pool thread.
        /// </summary>
        private void resetTimerCheck(bool monitor, int updateInterval = intervalCheckConnect)
        {
            // Stops and releases the old timer before the reference is dropped.
            checkTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            checkTimer?.Dispose();
            checkTimer = null;
            if (monitor)
            {
                checkTimer = new Timer((obj) =>
                {
                    OnCheckRxDeviceConnection();
                }, this, 0, updateInterval);
            }
        }

        private void resetTimerRedraw(bool monitor, int updateInterval = intervalRedraw)
        {
            redrawTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            redrawTimer?.Dispose();
            redrawTimer = null;
            if (monitor)
            {
                redrawTimer = new Timer((obj) =>
                {
                    OnRedrawTimeOut();
                }, this, 0, updateInterval);
            }
            else
            {
                // Stopping the redraw timer also returns the viewer to a neutral pose.
                ThreeDViewer.getInstance().UpdateOrientation(0, 0, 0);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It reads bWarningShown and writes Visibility through the
        /// Dispatcher.
        /// </summary>
        private void OnCheckRxDeviceConnection()
        {
            Console.WriteLine("[CheckRxDeviceConnection]");
            bool show = false;
            // Environment.TickCount counts milliseconds, so more than 3000 ms since the driver's
            // last HID time counts as disconnected. The early returns mean the Dispatcher is only
            // called when the state changes, not once a second.
            if (Environment.TickCount - DriverInstance.getInstance().lastHIDTime > 3*1000) // 3 sec
            {
                if (bWarningShown) return;
                show = true;
            }
            else
            {
                if (!bWarningShown) return;
                show = false;
            }
            bWarningShown = show;
            // The captured local show is posted asynchronously, so the timer thread never waits on
            // the UI.
            Dispatcher.BeginInvoke(new System.Action(() => { ucWarningDialog.Visibility = show ? Visibility.Visible : Visibility.Hidden; }));
        }

        /// <summary>
        /// Runs every 40 ms on a thread-pool thread. With both toggles on, it reads yaw, roll and
        /// pitch back and removes the 180 offset, so a stored 170 becomes -10. Any failed read
        /// skips the frame and leaves the viewer as it was. With either toggle off, the viewer is
        /// set to zero.
        /// </summary>
        private void OnRedrawTimeOut()
        {
            int yaw = 0, roll = 0, pitch = 0;

            if (b3DAudioEnable == true && bHeadTrackingOrientationEnable == true)
            {
                int value;
                Zalrerel.XearSDK.CmErr lastErr;
                if (Zalrerel.XearSDK.GetProperty(AudioEndpointUID, propertyName_HeadTracking_Yaw, out value, out lastErr))
                {
                    yaw = value - 180;
                }
                else return;

                if (Zalrerel.XearSDK.GetProperty(AudioEndpointUID, propertyName_HeadTracking_Roll, out value, out lastErr))
                {
                    roll = value - 180;
                }
                else return;

                if (Zalrerel.XearSDK.GetProperty(AudioEndpointUID, propertyName_HeadTracking_Pitch, out value, out lastErr))
                {
                    pitch = value - 180;
                }
                else return;
            }
            else
            {
                yaw = 0;
                pitch = 0;
                roll = 0;
            }

            ThreeDViewer.getInstance().UpdateOrientation(yaw, pitch, roll);
        }

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            int propertyValue = (Btn_Enable.IsChecked == true ? 1 : 0);
            b3DAudioEnable = (Btn_Enable.IsChecked == true ? true : false);

            Zalrerel.XearSDK.CmErr lastErr;
            Zalrerel.XearSDK.SetProperty(AudioEndpointUID, propertyName_HeadTracking_Enable, propertyValue, out lastErr);
            // The new enable state goes to the driver's HID path as well as to the SDK property.
            DriverInstance.getInstance().SetHIDStatus(AudioEndpointUID, propertyName_HeadTracking_Enable, (byte)propertyValue);
        }

        private void Btn_EnableReverb_Click(object sender, RoutedEventArgs e)
        {
            int propertyValue = (Btn_EnableReverb.IsChecked == true ? 1 : 0);
            Zalrerel.XearSDK.CmErr lastErr;
            Zalrerel.XearSDK.SetProperty(AudioEndpointUID, propertyName_HeadTracking_Reverb, propertyValue, out lastErr);
        }

        private void Btn_EnableHeadTracking_Click(object sender, RoutedEventArgs e)
        {
            int propertyValue = (Btn_EnableHeadTracking.IsChecked == true ? 1 : 0);
            bHeadTrackingOrientationEnable = (Btn_EnableHeadTracking.IsChecked == true ? true : false);

            Zalrerel.XearSDK.CmErr lastErr;
            Zalrerel.XearSDK.SetProperty(AudioEndpointUID, propertyName_HeadTracking_Orientation_Enable, propertyValue, out lastErr);
            // An open guide is told at once, so its step 1 Next button can unlock.
            if(guideWindow != null)
            {
                guideWindow.isEnableHeadTrackingPressed = (bool)Btn_EnableHeadTracking.IsChecked;
                guideWindow.CheckStepState();
            }
        }

        private void Btn_Reset_Click(object sender, RoutedEventArgs e)
        {
            // Performs the same re-centre as entering step 2 of the guide.
            DriverInstance.getInstance().HeadTrackingReset();
        }

        private void Btn_Guide_Click(object sender, RoutedEventArgs e)
        {
            // At most one guide at a time; the Closed handler clears the field so the guide can be
            // opened again, and hides the overlay however the guide was closed.
            if (guideWindow == null)
            {
                guideWindow = new GuideWindow(htGuide, AudioEndpointUID);
                foreach (Window window in Application.Current.Windows)
                {
                    // Docks the guide 10 px to the right of the first SubWindow found, owned by
                    // it. Without one, placement is left to the default. A SubWindow's Width is NaN
                    // when its content sets none, so the shown width is used.
                    if (window.GetType() == typeof(SubWindow))
                    {
                        guideWindow.Left = window.Left + window.ActualWidth + 10;
                        guideWindow.Top = window.Top + 30;
                        guideWindow.Owner = window;
                        break;
                    }
                }

                guideWindow.Closed += (object s, EventArgs ev) =>
                {
                    guideWindow = null;
                    htGuide.Visibility = Visibility.Hidden;
                };

                guideWindow.Show();
            }
        }
    }
}
