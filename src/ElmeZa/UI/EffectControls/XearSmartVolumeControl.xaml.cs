/*
 * Syncs a smart volume panel with three integer properties of the audio endpoint given to the
 * constructor: an enable flag, a level and a mode. RefreshAllControls runs on Loaded and reads
 * each through XearSDK.GetProperty, skipping any read that returns false. It sets the toggle, the
 * slider and one of two mode radio buttons. User input goes back through XearSDK.SetProperty: the
 * toggle on Click, the slider on ValueChanged and the mode buttons on Checked. The reset button
 * only moves the slider.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Zalrerel;
using Microsoft.Win32;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// XearSmartVolumeControl.xaml 的交互逻辑
    /// </summary>
    public partial class XearSmartVolumeControl : UserControl, IUsrCtrlProperty
    {
        public List<string> propertyNames { get; set; } = new List<string>();

        private Guid _audEndptUID;

        // property for SmartVolume UI
        private const string propertyName_SmartVolume_Enable = "Enable_ADAPTIVEVOLUME_GFX";
        private const string propertyName_SmartVolume_Level = "ADAPTIVEVOLUME_LEVEL";
        private const string propertyName_SmartVolume_Mode = "ADAPTIVEVOLUME_MODE";


        public XearSmartVolumeControl(Guid audioEndpointUID)
        {
            InitializeComponent();
            _audEndptUID = audioEndpointUID;
            InitPropertyNames();
        }

        private void XearSmartVolumeControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
        }

        public void RefreshAllControls()
        {
            int outputValue = 0;
            Zalrerel.XearSDK.CmErr ecErr;
            if (Zalrerel.XearSDK.GetProperty(_audEndptUID,
                                        propertyName_SmartVolume_Enable,
                                        out outputValue,
                                        out ecErr))
            {
                Btn_Enable.IsChecked = (outputValue == 1);
            }

            // 更新 Level
            int outputValue2 = 0;
            if (Zalrerel.XearSDK.GetProperty(_audEndptUID,
                                        propertyName_SmartVolume_Level,
                                        out outputValue2,
                                        out ecErr))
            {
                // A changed slider value raises ValueChanged, so Slider_Level_ValueChanged writes
                // this level straight back.
                Slider_Level.Value = outputValue2;
            }

            int outputValue3 = 0;
            if (Zalrerel.XearSDK.GetProperty(_audEndptUID,
                                        propertyName_SmartVolume_Mode,
                                        out outputValue3,
                                        out ecErr))
            {
                // Mode 0 checks Music and 1 checks Speech, while other values leave both buttons
                // unchanged. Unlike Click, Checked is raised when IsChecked is set in code, so
                // RadioButton_Mode_Checked also writes the mode back.
                if (outputValue3 == 0)
                {
                    RadioButton_Music_Mode.IsChecked = true;
                }
                else if (outputValue3 == 1)
                {
                    RadioButton_Speech_Mode.IsChecked = true;
                }
            }
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_SmartVolume_Enable);
            propertyNames.Add(propertyName_SmartVolume_Level);
            propertyNames.Add(propertyName_SmartVolume_Mode);
        }

        #region on SmartVolume UI

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            int propertyValue = (Btn_Enable.IsChecked == true ? 1 : 0);
            Zalrerel.XearSDK.CmErr ecErr;
            Zalrerel.XearSDK.SetProperty(_audEndptUID,
                                        propertyName_SmartVolume_Enable,
                                        propertyValue,
                                        out ecErr);
        }

        private void Slider_Level_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int propertyValue = (int)e.NewValue;
            Zalrerel.XearSDK.CmErr ecErr;

            Zalrerel.XearSDK.SetProperty(_audEndptUID,
                propertyName_SmartVolume_Level,
                propertyValue,
                out ecErr
                );
        }

        private void Btn_Reset_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // The assignment is deferred until the click handler returns and clamped to the
                // slider's range. The write of 70 then happens in Slider_Level_ValueChanged.
                Slider_Level.Value = 70;
            }));
        }

        private void RadioButton_Mode_Checked(object sender, RoutedEventArgs e)
        {
            // The number comes from the Tag, so each button's Tag must match the 0 or 1 that
            // RefreshAllControls maps to it. A null Tag converts to 0, the text "1" converts to 1,
            // and non-numeric text throws a FormatException. Checked fires only for the button
            // becoming checked, not for the one its group unchecks.
            int propertyValue = Convert.ToInt32((sender as RadioButton).Tag);
            Zalrerel.XearSDK.CmErr ecErr;

            Zalrerel.XearSDK.SetProperty(_audEndptUID,
                propertyName_SmartVolume_Mode,
                propertyValue,
                out ecErr
                );
        }

        #endregion on SmartVolume UI

    }
}
