/*
 * Shows one audio endpoint as a draggable console on the main window's canvas and fills it with
 * panels for battery, jack information, app sessions, volume, peak meter, effects, balance and
 * mute. The constructor reads current effect states from the SDK and writes them to the device's
 * HID objects. Loaded then refills the license list and builds the panels, and Unloaded clears
 * them, so panels are hosted only between those two events. Other code updates the panels through
 * the public Refresh methods, each of which posts to this control's dispatcher. Dragging the drag
 * area changes only Canvas.Left, reports the offset to MainWindow while moving, and calls
 * MainWindow.AlignConsole on release.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Zalrerel.XearSDK;

using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Helpers;
using ElmeZa.UI.ControlWindow.Content;
using ElmeZa.UI.UserControls.EndpointControl.PropertyPanel;

namespace ElmeZa.UI.UserControls.EndpointControl
{
    /// <summary>
    /// EndpointConsole.xaml 的互動邏輯
    /// </summary>
    public partial class EndpointConsole : UserControl
    {
        public int orderInCanvas { get; set; }
        public bool isShow { get; set; }
        public JackDeviceInfo devInfo
        {
            get
            {
                return _devInfo;
            }
        }
        /// <summary>
        /// Looked up on every access from the window that currently hosts this control. The cast
        /// expects that window to be a MainWindow, and Window.GetWindow gives null while the
        /// control is in no window.
        /// </summary>
        private MainWindow MW => (MainWindow)Window.GetWindow(this);

        private JackDeviceInfo _devInfo = new JackDeviceInfo();

        /// <summary>
        /// 電池電量UI模組
        /// </summary>
        private PanelBattery _panelBattery;

        /// <summary>
        /// 硬體狀態UI模組
        /// </summary>
        private PanelJackInformation _panelJackInformation;

        /// <summary>
        /// 應用程式音量UI模組
        /// </summary>
        private PanelSession _panelSession;

        /// <summary>
        /// 裝置音量UI模組
        /// </summary>
        private PanelVolume _panelVolume;

        /// <summary>
        /// Peak Meter音量大小UI模組
        /// </summary>
        private PanelPeakMeter _panelPeakMeter;

        /// <summary>
        /// 效果UI模組
        /// </summary>
        private PanelEffect _panelEffect;

        /// <summary>
        /// 耳機平衡
        /// </summary>
        private PanelBalance _panelBalance;

        /// <summary>
        /// 靜音
        /// </summary>
        private PanelMute _panelMute;

        /// <summary>
        /// True from a left press on the drag area until its release, and mouse movement moves the
        /// console only while it is set.
        /// </summary>
        private bool isMouseDown = false;

        /// <summary>
        /// Canvas.Left at the moment of the press, used as the base for the offset reported while
        /// dragging. leftBorder is the pointer's X inside this control at the press.
        /// </summary>
        private double startPosition;
        private int leftBorder;

        public EndpointConsole(JackDeviceInfo devInfo)
        {
            this._devInfo = new JackDeviceInfo();
            this._devInfo = devInfo;
            InitializeComponent();
            // Runs before Loaded refills licenseCategoryList, so its license checks use the list
            // as it arrived in devInfo.
            InitHIDEffect();

            // The IsCMDevice border is hidden when string50 is empty and at most one license
            // category is listed. InitAllPanel later reads that visibility to set the gaming
            // border on four panels.
            if (devInfo.string50 == "" && devInfo.licenseCategoryList.Count <= 1)
            {
                this.Border_IsCMDevice.Visibility = Visibility.Collapsed;
            }
        }
        private void EndpointConsole_Loaded(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine("EndpointConsole_Loaded:{0} {1}", _devInfo.controllerDisplayName, _devInfo.jackType.ToString());

            // get supported license categoty
            _devInfo.licenseCategoryList.Clear();
            // Clearing first and then refilling from the SDK's SupportedLicenseCategory property
            // keeps repeated loads from stacking duplicate entries.
            CmLicenseCategory[] licenseCategoryList;
            Zalrerel.XearSDK.GetProperty(_devInfo.audEndptUID, "SupportedLicenseCategory", out licenseCategoryList, out CmErr errCode);
            foreach (CmLicenseCategory item in licenseCategoryList)
            {
                _devInfo.licenseCategoryList.Add(item);
            }

            // Panels are created only after the list is refilled, so those handed _devInfo receive
            // it with the current license categories.
            InitAllPanel();
        }
        private void EndpointConsole_Unloaded(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine("EndpointConsole_Unloaded:{0} {1}", _devInfo.controllerDisplayName, _devInfo.jackType.ToString());

            // Tearing down on Unloaded pairs with building on Loaded, so a console that is removed
            // and added again gets a new set of panels.
            UninitAllPanel();
        }

        #region UIEvent
        private void Button_DeviceRemove_Click(object sender, RoutedEventArgs e)
        {
            // Passes false and this endpoint's UID to MainWindow.ShowDevice; nothing in this
            // control changes directly.
            MW.ShowDevice(false, devInfo.audEndptUID);
        }

        private void Button_LEDControl_Click(object sender, RoutedEventArgs e)
        {
            // Each click builds a new LEDControl page for this device and hands it to the main
            // window to open as a sub-window. The jack setting button below follows the same
            // pattern.
            LEDControl subPage = new LEDControl(_devInfo);
            MW.OpenSubWindow(subPage);
        }

        private void Button_JackSetting_Click(object sender, RoutedEventArgs e)
        {
            JackSetting subPage = new JackSetting(_devInfo);
            MW.OpenSubWindow(subPage);
        }
        #endregion

        /// <summary>
        /// Reads the endpoint's current effect switches from the SDK by property name and writes
        /// each one, as a byte under the same name, to the device's HID objects. Of the effect
        /// codes the driver lists for ZalreRelHIDObj, only conThearter, aiModelSetting and
        /// headTracking do any work, and each of them first needs its matching license category.
        /// Every other code falls through to break with no action.
        /// </summary>
        private void InitHIDEffect()
        {
            if (devInfo.ZalreRelHIDObj != IntPtr.Zero)
            {
                byte[] efxList = DriverInstance.getInstance().GetSupportedList(devInfo.ZalreRelHIDObj);
                // An empty list skips the loop, but the speaker shifter step below still runs.
                if (efxList.Length != 0)
                {
                    foreach (byte efx in efxList)
                    {
                        switch (efx)
                        {
                            case (byte)HIDEfect.noEfect:
                                break;
                            case (byte)HIDEfect.loudness:
                                break;
                            case (byte)HIDEfect.conThearter:
                                {
                                    // Inside the switch, continue moves on to the next effect
                                    // code, so an unlicensed effect is not sent.
                                    if (!_devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_XearSurroundHeadphone))
                                        continue;

                                    GetProperty(_devInfo.audEndptUID, "Enable_CONLAB_HPSPK_LFX", out int enableConlab, out CmErr errCode);
                                    DriverInstance.getInstance().SetHIDStatus(devInfo.ZalreRelHIDObj, "Enable_CONLAB_HPSPK_LFX", (byte)enableConlab);
                                }
                                break;
                            case (byte)HIDEfect.m6cm_bass:
                                break;
                            case (byte)HIDEfect.m6cm_NC:
                                break;
                            case (byte)HIDEfect.m6cm_ambient:
                                break;
                            case (byte)HIDEfect.m6cm_ANC_noWind:
                                break;
                            case (byte)HIDEfect.m6cm_outdoor:
                                break;
                            case (byte)HIDEfect.m6cm_strongBass:
                                break;
                            case (byte)HIDEfect.m6cm_man:
                                break;
                            case (byte)HIDEfect.m6cm_woman:
                                break;
                            case (byte)HIDEfect.m6cm_cancel_all_noise:
                                break;
                            case (byte)HIDEfect.CVC_0:
                                break;
                            case (byte)HIDEfect.aiRGB:
                                break;
                            case (byte)HIDEfect.PlaybackAiRGB:
                                break;
                            case (byte)HIDEfect.aiModelSetting:
                                {
                                    // Render endpoints use the playback property only when
                                    // string50 is exactly CMA196, and other render endpoints send
                                    // nothing. Capture endpoints use AI_NR_Enable. Both paths are
                                    // gated on the AI noise reduction license.
                                    if (_devInfo.string50.Equals("CMA196") &&
                                        _devInfo.dataFlow == CmDataFlow.CDF_Render)
                                    {
                                        if (!_devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_AINoiseReduction))
                                            continue;

                                        GetProperty(_devInfo.audEndptUID, "AI_Playback_NR_Enable", out int nr_enable, out CmErr errCode);
                                        DriverInstance.getInstance().SetHIDStatus(devInfo.ZalreRelHIDObj, "AI_Playback_NR_Enable", (byte)nr_enable);
                                    }
                                    else if (_devInfo.dataFlow == CmDataFlow.CDF_Capture)
                                    {
                                        if (!_devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_AINoiseReduction))
                                            continue;

                                        GetProperty(_devInfo.audEndptUID, "AI_NR_Enable", out int nr_enable, out CmErr errCode);
                                        DriverInstance.getInstance().SetHIDStatus(devInfo.ZalreRelHIDObj, "AI_NR_Enable", (byte)nr_enable);
                                    }
                                }
                                break;
                            case (byte)HIDEfect.virtualSound:
                                break;
                            case (byte)HIDEfect.headTracking:
                                {
                                    if (!_devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_HeadTracking))
                                        continue;

                                    GetProperty(_devInfo.audEndptUID, "HeadTracking_Enable", out int enableHeadTracking, out CmErr errCode);
                                    DriverInstance.getInstance().SetHIDStatus(devInfo.ZalreRelHIDObj, "HeadTracking_Enable", (byte)enableHeadTracking);
                                }
                                break;
                        }
                    }
                }
            }

            // The speaker shifter's state goes to the 108 HID object, when the device has one.
            if (devInfo.ZalreRel108HIDObj != IntPtr.Zero)
            {
                // Without the speaker shifter license category, the 108 object is left untouched.
                if (_devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_SpeakerShifter))
                {
                    GetProperty(_devInfo.audEndptUID, "Enable_SS_LFX", out int enableSS_LFX, out CmErr errCode);
                    DriverInstance.getInstance().SetHIDStatus(devInfo.ZalreRel108HIDObj, "Enable_SS_LFX", (byte)enableSS_LFX);
                }
            }
        }
        /// <summary>
        /// Creates each panel with the part of the device data it needs, hosts it in its Grid
        /// placeholder, and keeps a field reference so the Refresh methods and UninitAllPanel can
        /// reach it.
        /// </summary>
        private void InitAllPanel()
        {
            this._panelBattery = new PanelBattery(_devInfo.HeadTrackingHIDObj);
            this.Grid_PanelBattery.Children.Add(this._panelBattery);

            this._panelJackInformation = new PanelJackInformation(_devInfo);
            this.Grid_PanelJackInformation.Children.Add(this._panelJackInformation);

            this._panelSession = new PanelSession(_devInfo.audEndptUID);
            this.Grid_PanelSession.Children.Add(this._panelSession);

            this._panelVolume = new PanelVolume(_devInfo.audEndptUID);
            this.Grid_PanelVolume.Children.Add(this._panelVolume);

            // The second argument is true for zero or one channel: channelCount 1 gives true and 2
            // gives false.
            this._panelPeakMeter = new PanelPeakMeter(_devInfo.dataFlow, _devInfo.channelCount <= 1, _devInfo.audEndptUID);
            this.Grid_PanelPeakMeter.Children.Add(this._panelPeakMeter);

            this._panelEffect = new PanelEffect(_devInfo);
            this._panelEffect.HorizontalAlignment = HorizontalAlignment.Right;
            this.Grid_PanelEffect.Children.Add(this._panelEffect);

            this._panelBalance = new PanelBalance(_devInfo.channelCount, _devInfo.audEndptUID);
            this._panelBalance.Visibility = Visibility.Collapsed;
            this.Grid_PanelBalance.Children.Add(this._panelBalance);
            // Subscribed here and removed in UninitAllPanel before the balance grid is cleared, so
            // each load adds one handler to a fresh pair of panels.
            this._panelVolume.VolMinimizeTriggered += this._panelBalance.VolMinimizeTriggered;

            this._panelMute = new PanelMute(_devInfo.dataFlow, _devInfo.audEndptUID);
            this.Grid_PanelMute.Children.Add(this._panelMute);

            // Devices without an LED object get no LED button.
            if (_devInfo.ZalreRelLEDObj == IntPtr.Zero)
            {
                Button_LEDControl.Visibility = Visibility.Collapsed;
            }

            // Border_IsCMDevice was set in the constructor, and its visibility here drives the
            // gaming border of the session, effect, balance and volume panels together.
            bool visible = Border_IsCMDevice.Visibility == Visibility.Visible;
            _panelSession.ShowGamingBorder(visible);
            _panelEffect.ShowGamingBorder(visible);
            _panelBalance.ShowGamingBorder(visible);
            _panelVolume.ShowGamingBorder(visible);
        }
        /// <summary>
        /// Empties every host grid. The panel fields keep their references until InitAllPanel
        /// replaces them on the next load.
        /// </summary>
        private void UninitAllPanel()
        {
            Grid_PanelBattery.Children.Clear();
            Grid_PanelJackInformation.Children.Clear();
            Grid_PanelSession.Children.Clear();
            Grid_PanelVolume.Children.Clear();
            Grid_PanelPeakMeter.Children.Clear();
            Grid_PanelEffect.Children.Clear();
            // Uses the same two instances that InitAllPanel subscribed, so this must run before
            // those fields are replaced.
            this._panelVolume.VolMinimizeTriggered -= this._panelBalance.VolMinimizeTriggered;
            Grid_PanelBalance.Children.Clear();
            Grid_PanelMute.Children.Clear();
        }

        /// <summary>
        /// UI更新電池狀態
        /// </summary>
        /// <param name="percentage">電池電量</param>
        /// <param name="chargingState">充電狀態</param>
        public void RefreshPanelBattery(int percentage, int chargingState)
        {
            if (this._panelBattery != null)
            {
                // The null check makes calls before the first load do nothing. InvokeAsync queues
                // the update on this control's dispatcher thread, so callers on other threads can
                // use it, and the update runs after this method returns. The other Refresh methods
                // follow this pattern.
                this.Dispatcher.InvokeAsync(() =>
                {
                    this._panelBattery.UpdateUI(percentage, chargingState);
                });
            }
        }

        /// <summary>
        /// UI更新硬體狀態
        /// </summary>
        public void RefreshPanelJackInformation()
        {
            if (this._panelJackInformation != null)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    this._panelJackInformation.UpdateUI();
                });
            }
        }


        /// <summary>
        /// UI更新應用程式音量大小
        /// </summary>
        public void RefreshPanelSession()
        {
            if (this._panelSession != null)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    this._panelSession.UpdateUI();
                });
            }
        }

        /// <summary>
        /// UI更新裝置音量大小
        /// </summary>
        public void RefreshPanelVolume()
        {
            if (this._panelVolume != null)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    this._panelVolume.UpdateUI();
                });
            }
        }

        /// <summary>
        /// UI更新靜音
        /// </summary>
        public void RefreshPanelMute()
        {
            if (this._panelMute != null)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    this._panelMute.UpdateUI();
                });
            }
        }

        /// <summary>
        /// UI更新效果
        /// </summary>
        public void RefreshPanelEffect(string propName)
        {
            if (this._panelEffect != null)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    // propName is captured by the lambda and passed unchanged when the queued call
                    // runs.
                    this._panelEffect.UpdateUI(propName);
                });
            }
        }

        /// <summary>
        /// UI更新語言
        /// </summary>
        public void RefreshLang()
        {
            // Only the effect panel is told of a language change; no other panel gets a call from
            // here.
            if (this._panelEffect != null)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    _panelEffect.RefreshLang();
                });
            }
        }

        private void Grid_DragArea_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (isMouseDown)
            {
                // Adds how far the pointer now sits from the grab point, which keeps that point
                // under the cursor. With Left 200 and a grab at X 30, a pointer at X 45 moves Left
                // to 215.
                Canvas.SetLeft(this, Canvas.GetLeft(this) + e.GetPosition(this).X - leftBorder);

                // The value passed with this console is the total shift since the press, 15 in
                // that example.
                MW.OnEndpointConsoleOrderdChanged(this, Canvas.GetLeft(this) - startPosition);
                System.Console.WriteLine(string.Format("MouseMove: {0}", Canvas.GetLeft(this) - startPosition));
            }
        }

        /// <summary>
        /// Capturing the mouse on the drag grid keeps move and release events arriving even when
        /// the pointer leaves the grid during a fast drag.
        /// </summary>
        private void Grid_DragArea_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as Grid).CaptureMouse();
            startPosition = Canvas.GetLeft(this);
            System.Console.WriteLine($"startPosition: X:{startPosition}");
            // ZIndex 1 draws the dragged console above its siblings until the release resets it to
            // 0.
            Panel.SetZIndex(this, 1);
            // Convert.ToInt32 rounds to the nearest whole number with halves going to even, so
            // 30.5 becomes 30.
            leftBorder = Convert.ToInt32(e.GetPosition(this).X);
            MW.OnEndpointConsoleMoved();
            isMouseDown = true;
            // Handled, so the main window does not take the press for a window drag.
            e.Handled = true;
        }

        private void Grid_DragArea_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The release undoes the press in reverse order: it stops tracking, frees the capture,
            // drops the z-order, then calls MainWindow.AlignConsole.
            isMouseDown = false;
            (sender as Grid).ReleaseMouseCapture();
            Panel.SetZIndex(this, 0);
            MW.AlignConsole();
        }
    }
}
