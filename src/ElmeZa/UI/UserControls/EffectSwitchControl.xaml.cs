/*
 * A checkbox that turns one audio effect on or off for one endpoint. AudioEndpointUID,
 * licenseCategoryObj and dataFlow must be set before Loaded. On Loaded the driver maps the data
 * flow and license category to a property key, then the label, tooltip and checked state are
 * filled in. A click writes 1 or 0 through the SDK and, on success, passes the value to the
 * driver's HID status. On failure it re-reads the property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using static Zalrerel.XearSDK;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.UserControls
{
    /// <summary>
    /// EffectSwitchControl.xaml 的交互逻辑
    /// </summary>
    public partial class EffectSwitchControl : UserControl
    {
        string propertyKeyName;
        public Guid AudioEndpointUID { get; set; }
        public CmLicenseCategory licenseCategoryObj { get; set; }
        public CmDataFlow dataFlow { get; set; }
        const string EffectPrefix = "Effect_ShortName_";
        
        /// <summary>
        /// The key is filled on Loaded, so this returns null before the control has loaded.
        /// </summary>
        public string PropertyName() => propertyKeyName;

        public EffectSwitchControl()
        {
            InitializeComponent();
        }
        private void EffectSwitchControl_Loaded(object sender, RoutedEventArgs e)
        {
            DriverInstance.getInstance().GetPropertyKeyName(dataFlow, licenseCategoryObj, ref propertyKeyName);
            RefeshLang();
            RefreshEffect();
        }
        public void RefeshLang()
        {
            string effectToolTip;
            // Substring(4) drops the first four characters of the enum name. Example:
            // CLC_Equalizer10Bands gives the key Effect_ShortName_Equalizer10Bands. A name shorter
            // than four characters would throw.
            string effectNameKeyStr = EffectPrefix + licenseCategoryObj.ToString().Substring(4);
            string effectName = this.TryFindResource(effectNameKeyStr)?.ToString() ?? "DefaultEffect";
            // The capture-side 10-band equalizer gets its own microphone tooltip key instead of
            // the generic one.
            if (licenseCategoryObj == CmLicenseCategory.CLC_Equalizer10Bands && dataFlow == CmDataFlow.CDF_Capture)
            {
                effectToolTip = this.TryFindResource("ToolTip_CLC_Equalizer10Bands_Mic")?.ToString() ?? "Mic_EQ";
            }
            else
            {
                // Unlike the label key, the tooltip key keeps the full enum name, for example
                // ToolTip_CLC_Equalizer10Bands.
                string effectToolStr = string.Format("ToolTip_{0}", licenseCategoryObj.ToString());
                effectToolTip = this.TryFindResource(effectToolStr)?.ToString() ?? "DefaultEffect";
            }

            // The resources are looked up on the calling thread; only the assignment to the label
            // and checkbox is queued on the dispatcher.
            Dispatcher.BeginInvoke((Action)(() => {
                Label_EffectName.Content = effectName;
                CheckBox_EffectSwitch.ToolTip = effectToolTip;
            }));
        }
        public void RefreshEffect()
        {
            int outDat;
            CmErr err;
            // When the read fails, nothing is queued and the checkbox keeps its previous state.
            if (Zalrerel.XearSDK.GetProperty(AudioEndpointUID, propertyKeyName, out outDat, out err))
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Only the value 1 checks the box; 0 or any other value unchecks it.
                    CheckBox_EffectSwitch.IsChecked = outDat == 1;
                }));
            }
        }
        private void EffectSwitch_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable; anything other than true, including null, is written as 0.
            int intVal = CheckBox_EffectSwitch.IsChecked == true ? 1 : 0;
            CmErr err;
            if (Zalrerel.XearSDK.SetProperty(AudioEndpointUID, propertyKeyName, intVal, out err))
            {
                DriverInstance.getInstance().SetHIDStatus(AudioEndpointUID, propertyKeyName, (byte)intVal);
            }
            else
            {
                // A write the driver refused shows the state it still holds.
                RefreshEffect();
            }
        }

        
    }
}
