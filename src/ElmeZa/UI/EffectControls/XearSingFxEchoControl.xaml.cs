/*
 * Links a microphone echo panel to an on/off flag and a level on the audio endpoint whose GUID the
 * constructor stores. On Loaded, RefreshAllControls copies both values from XearSDK.GetProperty
 * into the toggle and the slider, skipping any read that returns false. The toggle, the slider and
 * the reset button write back through XearSDK.SetProperty.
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
    /// XearSingFxEchoControl.xaml 的交互逻辑
    /// </summary>
    public partial class XearSingFxEchoControl : UserControl, IUsrCtrlProperty
    {
        public List<string> propertyNames { get; set; } = new List<string>();

        private Guid _audEndptUID;

        // property for Xear SingFx Echo UI
        const string propertyName_Echo_Enable = "Enable_MICECHO";
        const string propertyName_Echo_Level = "MICECHO_Level";
        const int defaultEchoLevel = 0;

        public XearSingFxEchoControl(Guid audEndptUID)
        {
            InitializeComponent();
            // This runs before _audEndptUID is set, which works because InitPropertyNames reads
            // only the constant names.
            InitPropertyNames();
            _audEndptUID = audEndptUID;
        }

        private void XearSingFxEchoControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
        }

        public void RefreshAllControls()
        {
            var actEdptEnable = 0;
            Zalrerel.XearSDK.CmErr ecErr;
            
            if (Zalrerel.XearSDK.GetProperty(
                    _audEndptUID,
                    propertyName_Echo_Enable,
                    out actEdptEnable,
                    out ecErr))
            {
                Btn_Enable.IsChecked = (actEdptEnable == 1);
            }

            var levelValue = 0;
            if (Zalrerel.XearSDK.GetProperty(
                    _audEndptUID,
                    propertyName_Echo_Level,
                    out levelValue,
                    out ecErr))
            {
                // Assigning the slider raises its ValueChanged when the value differs, so
                // Slider_Level_ValueChanged writes the refreshed level straight back.
                Slider_Level.Value = levelValue;
            }
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_Echo_Enable);
            propertyNames.Add(propertyName_Echo_Level);
        }

        #region on SingFx Echo UI

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            // A null (indeterminate) IsChecked is written as 0, the same as unchecked.
            int actEdptEnable = (Btn_Enable.IsChecked == true ? 1 : 0);
            Zalrerel.XearSDK.CmErr ecErr;
            Zalrerel.XearSDK.SetProperty(_audEndptUID, 
                                        propertyName_Echo_Enable, 
                                        actEdptEnable, 
                                        out ecErr);
        }

        private void Slider_Level_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates toward zero, so 3.6 writes 3 and -2.5 writes -2.
            int propertyValue = (int)e.NewValue;
            Zalrerel.XearSDK.CmErr ecErr;

            Zalrerel.XearSDK.SetProperty(_audEndptUID,
                propertyName_Echo_Level,
                propertyValue,
                out ecErr
                );
        }

        private void Btn_Reset_Click(object sender, RoutedEventArgs e)
        {
            // The dispatcher runs this after the click handler returns. The write to the SDK
            // happens in Slider_Level_ValueChanged, so a slider already at 0 raises no event and
            // nothing is written.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                Slider_Level.Value = defaultEchoLevel;
            }));
        }

        #endregion on SingFx Echo UI

    }
}
