/*
 * Drives a vocal fading panel from two integer properties of one audio endpoint: an enable flag
 * and a level whose reset value is 50. RefreshAllControls is called on Loaded and reads both
 * through XearSDK.GetProperty. Clicks and slider moves write them with XearSDK.SetProperty. The
 * reset button only sets the slider and relies on its ValueChanged handler to store the value.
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
    /// XearSingFxVocalFadingControl.xaml 的交互逻辑
    /// </summary>
    public partial class XearSingFxVocalFadingControl : UserControl, IUsrCtrlProperty
    {
        /// <summary>
        /// The list starts empty and the constructor adds two names. A further call to
        /// InitPropertyNames would add them again as duplicates.
        /// </summary>
        public List<string> propertyNames { get; set; } = new List<string>();

        private Guid _audEndptUID;

        // property for Xear SingFx Vocal Fading UI
        private const string propertyName_VF_Enable = "Enable_VOCALCANCEL_GFX";
        private const string propertyName_VF_Level = "VOCALCANCEL_LEVEL";
        private const int defaultVFLevel = 50;

        public XearSingFxVocalFadingControl(Guid audEndptUID)
        {
            InitializeComponent();
            InitPropertyNames();
            _audEndptUID = audEndptUID;
        }

        /// <summary>
        /// WPF can raise Loaded again when the control is re-added to a visual tree, and the
        /// controls are re-read each time.
        /// </summary>
        private void XearSingFxVocalFadingControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
        }

        public void RefreshAllControls()
        {
            var actEdptEnable = 0;
            Zalrerel.XearSDK.CmErr ecErr;
            
            if (Zalrerel.XearSDK.GetProperty(
                    _audEndptUID,
                    propertyName_VF_Enable,
                    out actEdptEnable,
                    out ecErr))
            {
                // Only exactly 1 checks the toggle, and any other value unchecks it.
                Btn_Enable.IsChecked = (actEdptEnable == 1);
            }

            var levelValue = 0;

            if (Zalrerel.XearSDK.GetProperty(
                    _audEndptUID,
                    propertyName_VF_Level,
                    out levelValue,
                    out ecErr))
            {
                Slider_Level.Value = levelValue;
            }
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_VF_Enable);
            propertyNames.Add(propertyName_VF_Level);
        }

        #region on SingFx Vocal Fading UI

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            // A null (indeterminate) IsChecked is written as 0, the same as unchecked.
            int actEdptEnable = (Btn_Enable.IsChecked == true ? 1 : 0);
            Zalrerel.XearSDK.CmErr ecErr;
            Zalrerel.XearSDK.SetProperty(_audEndptUID, 
                                        propertyName_VF_Enable, 
                                        actEdptEnable, 
                                        out ecErr);
        }

        private void Slider_Level_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int propertyValue = (int)e.NewValue;
            Zalrerel.XearSDK.CmErr ecErr;

            Zalrerel.XearSDK.SetProperty(_audEndptUID,
                propertyName_VF_Level,
                propertyValue,
                out ecErr
                );
        }

        private void Btn_Reset_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // For example, a slider at 80 moves to 50 and ValueChanged writes 50. A slider
                // already at 50 raises no event, so no write happens.
                Slider_Level.Value = defaultVFLevel;
            }));
        }

        #endregion on SingFx Vocal Fading UI

    }
}
