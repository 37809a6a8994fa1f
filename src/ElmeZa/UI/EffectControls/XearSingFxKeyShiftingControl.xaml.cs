/*
 * Ties a key shifting panel to an enable flag and a level kept for one audio endpoint. Each Loaded
 * event re-reads both values with XearSDK.GetProperty into the toggle and the slider. User changes
 * go back through XearSDK.SetProperty. The reset button only moves the slider to defaultKSLevel,
 * so the slider's handler performs the write.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Zalrerel;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// XearSingFxKeyShiftingControl.xaml 的交互逻辑
    /// </summary>
    public partial class XearSingFxKeyShiftingControl : UserControl, IUsrCtrlProperty
    {
        public List<string> propertyNames { get; set; } = new List<string>();

        private Guid _audEndptUID;

        // property for Xear SingFx Key shifting UI
        private const string propertyName_KS_Enable = "Enable_KEYSHIFT_GFX";
        private const string propertyName_KS_Level = "KEYSHIFT_LEVEL";
        /// <summary>
        /// This is the target of Btn_Reset_Click. WPF clamps it to the slider's Minimum and
        /// Maximum, so the slider reaches 0 only if its range includes 0.
        /// </summary>
        private const int defaultKSLevel = 0;

        public XearSingFxKeyShiftingControl(Guid audEndptUID)
        {
            InitializeComponent();
            InitPropertyNames();
            _audEndptUID = audEndptUID;
        }

        private void XearSingFxKeyShiftingControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
        }

        public void RefreshAllControls()
        {
            var actEdptEnable = 0;
            Zalrerel.XearSDK.CmErr ecErr;
            
            if (Zalrerel.XearSDK.GetProperty(
                    _audEndptUID,
                    propertyName_KS_Enable,
                    out actEdptEnable,
                    out ecErr))
            {
                // Only exactly 1 checks the toggle. Setting IsChecked in code raises no Click, so
                // this does not write the flag back.
                Btn_Enable.IsChecked = (actEdptEnable == 1);
            }

            var levelValue = 0;

            if (Zalrerel.XearSDK.GetProperty(
                    _audEndptUID,
                    propertyName_KS_Level,
                    out levelValue,
                    out ecErr))
            {
                // When the level differs from the slider's current value, ValueChanged fires, and
                // Slider_Level_ValueChanged writes the same level back to the SDK.
                Slider_Level.Value = levelValue; 
            }
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_KS_Enable);
            propertyNames.Add(propertyName_KS_Level);
        }

        #region on SingFx Key Shifting UI

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            int actEdptEnable = (Btn_Enable.IsChecked == true ? 1 : 0);
            Zalrerel.XearSDK.CmErr ecErr;

            Zalrerel.XearSDK.SetProperty(_audEndptUID,
                                        propertyName_KS_Enable,
                                        actEdptEnable,
                                        out ecErr);
        }

        private void Slider_Level_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates toward zero, so 3.99 writes 3 and -1.5 writes -1.
            int propertyValue = (int)e.NewValue;
            Zalrerel.XearSDK.CmErr ecErr;

            Zalrerel.XearSDK.SetProperty(_audEndptUID,
                propertyName_KS_Level,
                propertyValue,
                out ecErr
                );
        }

        private void Btn_Reset_Click(object sender, RoutedEventArgs e)
        {
            // BeginInvoke queues the assignment to run on the UI thread after this click handler
            // has returned.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                Slider_Level.Value = defaultKSLevel;
            }));
        }

        #endregion on SingFx Key Shifting UI

    }
}
