/*
 * Connects a voice-changer panel to two integer properties of one audio endpoint: an on/off flag
 * and a mode number. RefreshAllControls runs on Loaded, reads both values through
 * XearSDK.GetProperty, and checks the toggle and the matching radio button. Clicks on the toggle
 * or on a mode button write back through XearSDK.SetProperty.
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
    /// XearMagicVoiceControl.xaml 的交互逻辑
    /// </summary>
    public partial class XearMagicVoiceControl : UserControl, IUsrCtrlProperty
    {
        public List<string> propertyNames { get; set; } = new List<string>();

        private Guid _audEndptUID;

        // property for Xear MagicVoice UI
        private const string propertyName_XearMagicVoice_Enable = "Enable_MAGICVOICE";
        private const string propertyName_XearMagicVoice_Mode = "MagicVoice_Selection";

        public XearMagicVoiceControl(Guid audioEndpointUID)
        {
            InitializeComponent();
            _audEndptUID = audioEndpointUID;
            InitPropertyNames();
        }

        /// <summary>
        /// WPF can raise Loaded more than once, for example each time the control is re-added to
        /// the visual tree, so both values are re-read each time.
        /// </summary>
        private void XearMagicVoiceControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
        }

        public void RefreshAllControls()
        {
            int outputValue = 0;
            Zalrerel.XearSDK.CmErr ecErr;
            if (Zalrerel.XearSDK.GetProperty(
                    _audEndptUID,
                    propertyName_XearMagicVoice_Enable,
                    out outputValue,
                    out ecErr))
            {
                Btn_Enable.IsChecked = (outputValue == 1);
            }

            var modeValue = 0;
            if (Zalrerel.XearSDK.GetProperty(
                    _audEndptUID,
                    propertyName_XearMagicVoice_Mode,
                    out modeValue,
                    out ecErr))
            {
                // Mode 0 selects Monster, 1 Cartoon, 2 Man and 3 Woman. Any other value, such as
                // 4, leaves the radio buttons as they were. Checking a button in code raises no
                // Click, so nothing is written back.
                switch (modeValue)
                {
                    case 0: RadioButton_ModeMonster.IsChecked = true; break;
                    case 1: RadioButton_ModeCartoon.IsChecked = true; break;
                    case 2: RadioButton_ModeMan.IsChecked = true; break;
                    case 3: RadioButton_ModeWoman.IsChecked = true; break;
                    default:
                        break;
                }
            }
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_XearMagicVoice_Enable);
            propertyNames.Add(propertyName_XearMagicVoice_Mode);
        }

        #region XearMagicVoice UI

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            // A null (indeterminate) IsChecked is written as 0, the same as unchecked.
            int propertyValue = (Btn_Enable.IsChecked == true ? 1 : 0);
            Zalrerel.XearSDK.CmErr ecErr;
            Zalrerel.XearSDK.SetProperty(
                _audEndptUID,
                propertyName_XearMagicVoice_Enable,
                propertyValue,
                out ecErr);
        }


        private void Btn_Mode_Click(object sender, RoutedEventArgs e)
        {
            // The mode comes from the clicked button's Tag, read as text and parsed. Each Tag must
            // therefore hold the number that the switch in RefreshAllControls maps back to that
            // button, for example "2" for Man. A null Tag, or a sender that is not a RadioButton,
            // throws a NullReferenceException here. Non-numeric text throws a FormatException.
            int propertyValue = Convert.ToInt32((sender as RadioButton).Tag.ToString());
            Zalrerel.XearSDK.CmErr ecErr;
            Zalrerel.XearSDK.SetProperty(
                _audEndptUID,
                propertyName_XearMagicVoice_Mode,
                propertyValue,
                out ecErr);
        }

        #endregion XearMagicVoice UI

    }
}
