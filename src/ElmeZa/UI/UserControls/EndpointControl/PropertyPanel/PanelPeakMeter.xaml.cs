/*
 * Drives left and right level bars for one endpoint. While the control is loaded, a thread-pool
 * timer polls the SDK's PeakValue every 100 ms and posts the values to the sliders through the
 * dispatcher. Unloading stops the timer and zeroes the bars. On Load, capture endpoints whose SDK
 * JackType is 2 also open an NAudio WASAPI capture at 48 kHz mono, which is stopped and released
 * on Unload. Mono endpoints read one combined value and show it on both bars.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Linq;
using System.Threading;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using static Zalrerel.XearSDK;

namespace ElmeZa.UI.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// Interaction logic for PanelPeakMeter.xaml
    /// </summary>
    public partial class PanelPeakMeter : UserControl
    {
        Guid _endpointUID;
        /// <summary>
        /// Chooses the channel query in RefreshPeakMeter: index -1 gives one value mirrored to both
        /// bars, and indices 0 and 1 give separate left and right values.
        /// </summary>
        bool _isMono;
        
        CmDataFlow _dataFlow;

        /// <summary>
        /// A System.Threading.Timer runs its callback on thread-pool threads, so RefreshPeakMeter
        /// never runs on the UI thread; the timer is replaced on every reset.
        /// </summary>
        Timer timerMonitorPeakMeter = null;

        /// <summary>
        /// Created in StartRecording and disposed and nulled in StopRecording; the null check in
        /// StartRecording stops a second Load from opening another capture.
        /// </summary>
        private WasapiCapture captureDevice;
        private WaveInEvent waveIn;
        
        public PanelPeakMeter( CmDataFlow dataFlow, bool isMono, Guid endpointUID)
        {
            InitializeComponent();
            _endpointUID = endpointUID;
            _isMono = isMono;

            _dataFlow = dataFlow;
        }

 
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Due time 0 makes the first poll run at once rather than after the first interval.
            resetTimerMonitorPeakMeter( true, 100 );
            StartRecording();
        }


        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            resetTimerMonitorPeakMeter(false, 100);
            StopRecording();
        }
        
        public void UpdateUI(float MasterValue)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Peak values run from 0 to 1 and the sliders from 0 to 100, so 0.42 becomes 42.
                Slider_PeakMeter_L.Value = MasterValue * 100;
                Slider_PeakMeter_R.Value = MasterValue * 100;
            }));
        }

        public void UpdateUI(float chanLValue, float chanRValue)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Any exception from assigning the slider values is swallowed here, so a bad value
                // skips that frame.
                try
                {
                    Slider_PeakMeter_L.Value = chanLValue * 100;
                    Slider_PeakMeter_R.Value = chanRValue * 100;
                }
                catch
                {
                }
            }));
        }

        /// <summary>
        /// Skipped while the panel is not Visible, which avoids SDK calls for a hidden meter. It
        /// runs on the timer's thread, so Visibility is read through the dispatcher.
        /// </summary>
        private void RefreshPeakMeter()
        {
            if (this.Dispatcher.Invoke(() => this.Visibility) == Visibility.Visible)
            {
                if ( _isMono )
                {
                    // Channel index -1 returns a single value, which is passed as both left and
                    // right.
                    if (GetProperty(_endpointUID, "PeakValue", out float[] outDats, out CmErr err, new[] { -1 }))
                    {
                        // UpdateUI posts through the dispatcher itself, so the values reach the
                        // sliders after two queued dispatcher hops.
                        this.Dispatcher.BeginInvoke(new Action(() => { UpdateUI(outDats[0], outDats[0]); }));
                    }
                }
                else
                {
                    // For stereo, outDats {0.3, 0.5} sets the left bar to 30 and the right bar to
                    // 50.
                    if (GetProperty(_endpointUID, "PeakValue", out float[] outDats, out CmErr err, new[] { 0, 1 }))
                    {
                        this.Dispatcher.BeginInvoke(new Action(() => { UpdateUI(outDats[0], outDats[1]); }));
                    }
                }
            }
        }

        private void resetTimerMonitorPeakMeter( bool monitor, int updateInterval = 100)
        {
            // Change(-1, -1) stops further ticks before Dispose, and clearing the field lets the
            // next call create a new timer.
            timerMonitorPeakMeter?.Change(-1, -1);
            timerMonitorPeakMeter?.Dispose();
            timerMonitorPeakMeter = null;
            if ( monitor )
            {
                timerMonitorPeakMeter = new Timer((obj) =>
                {
                    RefreshPeakMeter();
                }, this, 0, updateInterval ); 
            }
            else
            {
                // Zeroes both bars when monitoring stops, so a stopped meter does not keep its
                // last level.
                UpdateUI(0, 0);

            }
        }

        /// <summary>
        /// Scans the active capture endpoints for an ID that matches without regard to case; it
        /// returns null when nothing matches or no capture device is active.
        /// </summary>
        private MMDevice getCaptureDevivceByEndpointId(String endpointID)
        {
            var enumerator = new MMDeviceEnumerator();
            var DevicesArray = enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active).ToArray();
            if (DevicesArray.Count() > 0)
            {
                foreach (var endpoint in DevicesArray)
                {
                    if (endpoint.ID.ToLower() == endpointID.ToLower())
                    {
                        return endpoint;
                    }
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        private void StartRecording()
        {
            if (captureDevice == null)
            {
                // Both properties are read before the condition; the err result is reused for the
                // second read.
                GetProperty(_endpointUID, "EndpointID", out string endpointID, out CmErr err);
                GetProperty(_endpointUID, "JackType", out int jackType, out err);
                // Only capture endpoints whose SDK JackType equals 2 open a WASAPI capture, and
                // every other endpoint skips it.
                if (_dataFlow == CmDataFlow.CDF_Capture && 2 == jackType)
                {
                    // An empty endpoint ID or an ID with no matching active device falls back to
                    // NAudio's parameterless WasapiCapture, which opens the system default capture
                    // device.
                    if (endpointID != "")
                    {
                        MMDevice dev = getCaptureDevivceByEndpointId(endpointID);
                        if (dev != null)
                        {
                            captureDevice = new WasapiCapture(dev);
                        }
                        else
                        {
                            captureDevice = new WasapiCapture();
                        }
                    }
                    else
                    {
                        captureDevice = new WasapiCapture();
                    }
                    // The format must be set before StartRecording, here to 48000 Hz with one
                    // channel.
                    captureDevice.WaveFormat = new WaveFormat(48000, 1);
                    captureDevice.StartRecording();
                }
            }
        }

        /// <summary>
        /// Each device is stopped, disposed and nulled so that a later Load can create a fresh one;
        /// an exception is logged and leaves the remaining field as it was.
        /// </summary>
        private void StopRecording()
        {
            try
            {
                if (captureDevice != null)
                {
                    captureDevice.StopRecording();
                    captureDevice.Dispose();
                    captureDevice = null;
                }
                if (waveIn != null)
                {
                    waveIn.StopRecording();
                    waveIn.Dispose();
                    waveIn = null;
                }
            }
            catch
            {
                Console.WriteLine("Recording thread stop failed.");
            }

        }
    }
}
