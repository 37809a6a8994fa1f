/*
 * Lists the audio effects a device supports and holds a master switch that turns them all off or
 * back on. The constructor loads a saved JsonEffectStatus for the device. On load,
 * ArrangeEffectButton builds the switch controls and records whether the panel is usable, and
 * RefreshSystemEffectsControl then sets the master checkbox from that flag and the saved status,
 * so the two must run in that order. Switching the master off stores each effect's current value
 * and sets it to 0; switching it on writes the stored values back, and both paths save the status.
 * UpdateUI and RefreshLang pass property and language changes on to the child switches.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.ControlWindow.Content;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Driver.Settings;
using static Zalrerel.XearSDK;

namespace ElmeZa.UI.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// PanelEffect.xaml 的互動邏輯
    /// </summary>
    public partial class PanelEffect : UserControl
    {
        public void ShowGamingBorder(bool show)
        {
            // Hidden rather than Collapsed keeps the border's layout space while it is not shown.
            Border_IsCMDevice.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }


        /// <summary>
        /// Cast each time it is read, so it throws InvalidCastException if the application's main
        /// window is not a MainWindow.
        /// </summary>
        private MainWindow MW => (MainWindow)Application.Current.MainWindow;

        private JackDeviceInfo _devInfo;
        /// <summary>
        /// Set by ArrangeEffectButton and read afterwards by RefreshSystemEffectsControl.
        /// </summary>
        private bool _isEffectPanelEnabled;
        /// <summary>
        /// Saved state: the enable flag, plus a value per license category name that holds each
        /// effect's setting from before the master switch turned it off.
        /// </summary>
        private JsonEffectStatus effectStatus;

        public PanelEffect(JackDeviceInfo devInfo)
        {
            InitializeComponent();
            _devInfo = devInfo;
            // Loaded once per panel; the click handler changes it in memory and saves it back.
            effectStatus = DriverInstance.getInstance().configManager.LoadEffectStatus(_devInfo);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ArrangeEffectButton();
            RefreshSystemEffectsControl();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }


        public void UpdateUI(string propName)
        {
            if (this.StackPanel_EffectButtonList.Children.Count > 0)
            {
                foreach (var item in this.StackPanel_EffectButtonList.Children)
                {
                    if(item is EffectSwitchControl)
                    {
                        // Effect switches refresh only when their property name matches, compared
                        // with culture-sensitive CompareTo; the recording and MV2 switches refresh
                        // on any property change.
                        if((item as EffectSwitchControl).PropertyName().CompareTo(propName) == 0)
                        {
                            (item as EffectSwitchControl).RefreshEffect();
                        }
                    }
                    else if (item is RecEffectSwitchControl)
                    {
                        (item as RecEffectSwitchControl).RefreshEffect();
                    }
                    else if (item is MV2SwitchControl)
                    {
                        (item as MV2SwitchControl).RefreshEffect();
                    }
                }
            }
        }

        public void RefreshLang()
        {
            // Queued on the UI thread before the children are touched.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (this.StackPanel_EffectButtonList.Children.Count > 0)
                {
                    foreach (var item in this.StackPanel_EffectButtonList.Children)
                    {
                        if (item is EffectSwitchControl)
                        {
                            (item as EffectSwitchControl).RefeshLang();
                        }
                        else if (item is RecEffectSwitchControl)
                        {
                            (item as RecEffectSwitchControl).RefeshLang();
                        }
                        else if (item is MV2SwitchControl)
                        {
                            (item as MV2SwitchControl).RefeshLang();
                        }
                    }
                }
            }));
        }

        private void CheckBox_EffectSwitch_Click(object sender, RoutedEventArgs e)
        {
            effectStatus.enable = CheckBox_EffectSwitch.IsChecked.Value;
            if (CheckBox_EffectSwitch.IsChecked.Value)
            {
                //enbale to open
                foreach (var item in effectStatus.properties)
                {
                    string name = "";
                    // Keys that do not parse as a CmLicenseCategory are skipped; each parsed key
                    // is mapped to the SDK property name for the device's data flow before the
                    // saved value is written.
                    if (Enum.TryParse(item.Key, out CmLicenseCategory categoryRet))
                    {
                        DriverInstance.getInstance().GetPropertyKeyName(_devInfo.dataFlow, categoryRet, ref name);
                        Zalrerel.XearSDK.SetProperty(_devInfo.audEndptUID, name, (int)Convert.ToInt16(item.Value), out CmErr property_err);
                    }
                }
            }
            else
            {
                //disable to close
                foreach (var licenseObj in _devInfo.licenseCategoryList)
                {
                    // CLC_Unknown has no property to save or clear, so it is left out.
                    if (licenseObj == CmLicenseCategory.CLC_Unknown)
                    {
                        continue;
                    }
                    string propertyName = "";
                    DriverInstance.getInstance().GetPropertyKeyName(_devInfo.dataFlow, licenseObj, ref propertyName);
                    // The current value is read and stored before it is set to 0, so switching on
                    // again restores it; e.g. a level of 3 is saved as 3 and the device is left at
                    // 0.
                    Zalrerel.XearSDK.GetProperty(_devInfo.audEndptUID, propertyName, out int index, out CmErr property_err);
                    effectStatus.properties[licenseObj.ToString()] = index;
                    Zalrerel.XearSDK.SetProperty(_devInfo.audEndptUID, propertyName, 0, out property_err);
                }
            }
            // Saved after either branch, so the enable flag and any captured values are stored
            // together.
            DriverInstance.getInstance().configManager.SaveEffectStatus(_devInfo, effectStatus);
        }

        private void Button_EffectSetting_Click(object sender, RoutedEventArgs e)
        {
            EffectControl effectControl = new EffectControl(_devInfo);
            MW.OpenSubWindow(effectControl);
        }

        private void ArrangeEffectButton()
        {
            // Cleared first so a second Loaded does not add the switches twice.
            this.StackPanel_EffectButtonList.Children.Clear();
            // The panel is enabled only with more than one category; with one or none, the disable
            // overlay is shown and no switches are added.
            if (_devInfo.licenseCategoryList.Count > 1)
            {
                this.Rect_EffectPanel_Disbale.Visibility = System.Windows.Visibility.Hidden;

                _isEffectPanelEnabled = true;

                //获取unordered => ordered的categoryList
                System.Collections.Generic.List<CmLicenseCategory> licenseCategoryListOrdered = new System.Collections.Generic.List<CmLicenseCategory>();
                // Supported categories in the order the driver gives them; the per-effect switches
                // follow this order.
                DriverInstance.getInstance().GetOrderedSupportedEffectList(_devInfo, ref licenseCategoryListOrdered);

                //floating 1stEffect(for recording device)
                if (_devInfo.dataFlow == CmDataFlow.CDF_Capture)
                {
                    // The combined recording switch needs all four categories, checked in the
                    // device's own list rather than the ordered one.
                    bool bCanDispayRecCombined =
                        _devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_NoiseGate) &&
                        _devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_Compressor) &&
                        _devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_LDR) &&
                        _devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_AINoiseReduction);

                    if (bCanDispayRecCombined)
                    {
                        RecEffectSwitchControl recEffectSwitchControl = new RecEffectSwitchControl();
                        recEffectSwitchControl.AudioEndpointUID = _devInfo.audEndptUID;
                        recEffectSwitchControl.Margin = new Thickness(0, 0, 0, 5);
                        this.StackPanel_EffectButtonList.Children.Add(recEffectSwitchControl);
                    }

                    // The MV2 switch is the only switch AIMagicVoice gets, and it is added only
                    // for capture devices.
                    if(licenseCategoryListOrdered.Contains(CmLicenseCategory.CLC_AIMagicVoice))
                    {
                        MV2SwitchControl mv2SwitchControl = new MV2SwitchControl();
                        mv2SwitchControl.AudioEndpointUID = _devInfo.audEndptUID;
                        mv2SwitchControl.Margin = new Thickness(0, 0, 0, 5);
                        this.StackPanel_EffectButtonList.Children.Add(mv2SwitchControl);
                    }
                }

                // Any recording switches added above sit at the top of the stack, followed by one
                // switch per remaining category.
                foreach (CmLicenseCategory licenseObj in licenseCategoryListOrdered)
                {
                    //no effect switch for AIMagicVoice, added in floating panel
                    if (licenseObj == CmLicenseCategory.CLC_AIMagicVoice)
                    {
                        // On devices that are not capture devices, AIMagicVoice therefore gets no
                        // switch at all.
                        continue;
                    }
                    EffectSwitchControl effectSwitchControl = new EffectSwitchControl();
                    effectSwitchControl.AudioEndpointUID = _devInfo.audEndptUID;
                    effectSwitchControl.licenseCategoryObj = licenseObj;
                    effectSwitchControl.dataFlow = _devInfo.dataFlow;
                    effectSwitchControl.Margin = new Thickness(0, 0, 0, 5);
                    this.StackPanel_EffectButtonList.Children.Add(effectSwitchControl);
                }
            }
            else
            {
                this.Rect_EffectPanel_Disbale.Visibility = System.Windows.Visibility.Visible;
                _isEffectPanelEnabled = false;
            }
        }

        private void RefreshSystemEffectsControl()
        {
            if (_isEffectPanelEnabled)
            {
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    // Only the checked state is set here; IsEnabled keeps the value it already
                    // has.
                    this.CheckBox_EffectSwitch.IsChecked = effectStatus.enable;
                }));
            }
            else
            {
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    // Both values are false in this branch, which leaves the master switch
                    // unchecked and unusable.
                    this.CheckBox_EffectSwitch.IsChecked = _isEffectPanelEnabled;
                    //单声道、或没有音效功能的设备，disable
                    this.CheckBox_EffectSwitch.IsEnabled = _isEffectPanelEnabled;
                }));
            }
        }
    }
}
