/*
 * Binds a dynamic bass panel to three integer properties of the audio endpoint whose GUID the
 * constructor stores: an on/off flag, a level and a cutoff frequency. On Loaded,
 * RefreshAllControls reads each property through XearSDK.GetProperty and shows it in the toggle or
 * a slider. A read that returns false leaves its control as it was. The toggle's Click and each
 * slider's ValueChanged write the values back with XearSDK.SetProperty. The reset buttons only
 * move a slider, and that slider's handler does the write.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Zalrerel;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// XearDynamicBassControl.xaml 的交互逻辑
    /// </summary>
    public partial class XearDynamicBassControl : UserControl, IUsrCtrlProperty
    {
        /// <summary>
        /// Filled with the three property names by InitPropertyNames from the constructor; calling
        /// InitPropertyNames again appends the same names a second time.
        /// </summary>
        public List<string> propertyNames { get; set; } = new List<string>();

        private Guid _audEndptUID;

        // property for Dynamic Bass UI
        private const string propertyName_DynamicBass_Enable = "Enable_VIRTUALBASS_LFX";
        private const string propertyName_DynamicBass_Level = "VIRTUALBASS_Level";
        private const string propertyName_DynamicBass_Frequency = "VIRTUALBASS_CutOffFrequency";


        public XearDynamicBassControl(Guid audioEndpointUID)
        {
            InitializeComponent();
            _audEndptUID = audioEndpointUID;
            InitPropertyNames();
        }

        private void XearDynamicBassControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
        }

        public void RefreshAllControls()
        {
            int outputValue = 0;
            Zalrerel.XearSDK.CmErr ecErr;
            if (Zalrerel.XearSDK.GetProperty(
                    _audEndptUID,
                    propertyName_DynamicBass_Enable,
                    out outputValue,
                    out ecErr))
            {
                // Only exactly 1 counts as enabled, so 0 or any other value such as 2 unchecks the
                // toggle. Setting IsChecked in code raises no Click, so nothing is written back.
                Btn_Enable.IsChecked = (outputValue == 1);
            }

            var level = 0;
            if (Zalrerel.XearSDK.GetProperty(
                    _audEndptUID,
                    propertyName_DynamicBass_Level,
                    out level,
                    out ecErr))
            {
                // A slider raises ValueChanged when its value actually changes, so this assignment
                // also runs Slider_Level_ValueChanged and writes the same level back.
                Slider_Level.Value = level;
            }

            var freq = 0;
            if (Zalrerel.XearSDK.GetProperty(
                    _audEndptUID,
                    propertyName_DynamicBass_Frequency,
                    out freq,
                    out ecErr))
            {
                Slider_Frequency.Value = freq;
            }
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_DynamicBass_Enable);
            propertyNames.Add(propertyName_DynamicBass_Level);
            propertyNames.Add(propertyName_DynamicBass_Frequency);
        }

        #region on Dynamic Bass UI

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            int propertyValue = (Btn_Enable.IsChecked == true ? 1 : 0);
            Zalrerel.XearSDK.CmErr ecErr;
            Zalrerel.XearSDK.SetProperty(
                _audEndptUID,
                propertyName_DynamicBass_Enable,
                propertyValue,
                out ecErr);
        }

        private void Slider_Level_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates toward zero, so a slider at 7.9 writes 7.
            int propertyValue = (int)e.NewValue;
            Zalrerel.XearSDK.CmErr ecErr;

            Zalrerel.XearSDK.SetProperty(_audEndptUID,
                propertyName_DynamicBass_Level,
                propertyValue,
                out ecErr
                );
        }

        private void Btn_Reset_Level_Click(object sender, RoutedEventArgs e)
        {
            // The change is queued on the dispatcher, so the slider moves after this click handler
            // returns. The move then reaches the SDK through Slider_Level_ValueChanged. WPF keeps
            // a slider's value within its Minimum and Maximum, so 5 is clamped if it falls outside
            // that range.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                Slider_Level.Value = 5;
            }));
        }

        private void Slider_Frequency_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int propertyValue = (int)e.NewValue;
            Zalrerel.XearSDK.CmErr ecErr;

            Zalrerel.XearSDK.SetProperty(_audEndptUID,
                propertyName_DynamicBass_Frequency,
                propertyValue,
                out ecErr
                );
        }

        private void Btn_Reset_Freq_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // This follows the same deferred path as the level reset, and 200 reaches the SDK
                // through Slider_Frequency_ValueChanged.
                Slider_Frequency.Value = 200;
            }));
        }

        #endregion on Dynamic Bass UI

    }
}
