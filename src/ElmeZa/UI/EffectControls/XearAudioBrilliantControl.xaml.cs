/*
 * Binds an enable toggle and a level slider to two properties of one audio endpoint: values are
 * read when the control loads and written back whenever the toggle is clicked or the slider moves.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using static Zalrerel.XearSDK;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// Interaction logic for XearAudioBrilliant.xaml
    /// </summary>
    public partial class XearAudioBrilliantControl : UserControl, IUsrCtrlProperty
    {
        public List<string> propertyNames { get; set; } = new List<string>();
        private Guid _audEndptUID;

        private const string propertyName_AudioBrilliant_Enable = "Enable_AUDIOBRILLIANT_LFX";
        private const string propertyName_AudioBrilliant_Level = "AUDIOBRILLIANT_LEVEL";

        public XearAudioBrilliantControl(Guid audioEndpointUID)
        {
            InitializeComponent();
            _audEndptUID = audioEndpointUID;
            InitPropertyNames();
        }

        private void XearAudioBrilliantControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
        }

        public void RefreshAllControls()
        {
            int iValue = 0;
            CmErr cmerr;

            if (GetProperty(_audEndptUID, propertyName_AudioBrilliant_Enable, out iValue, out cmerr))
            {
                Btn_Enable.IsChecked = (iValue == 1) ? true : false;
            }

            iValue = 0;
            if (GetProperty(_audEndptUID, propertyName_AudioBrilliant_Level, out iValue, out cmerr))
            {
                // Setting the slider raises ValueChanged when the value differs, which writes the
                // same level straight back to the endpoint.
                Slider_Level.Value = iValue;
            }
        }
        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_AudioBrilliant_Enable);
            propertyNames.Add(propertyName_AudioBrilliant_Level);
        }

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            int iValue;
            iValue = Btn_Enable.IsChecked == true ? 1 : 0;
            CmErr cmerr;
            SetProperty(_audEndptUID, propertyName_AudioBrilliant_Enable, iValue, out cmerr);
        }

        private void Slider_Level_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates, so a slider value of 2.7 is written as 2.
            int iValue = (int)e.NewValue;
            CmErr cmerr;
            SetProperty(_audEndptUID, propertyName_AudioBrilliant_Level, iValue, out cmerr);
        }

        /// <summary>
        /// Queues the slider reset to 3 on the dispatcher; if that changes the value, the resulting
        /// ValueChanged writes level 3 to the endpoint. The enable state is left as it is.
        /// </summary>
        private void Btn_Reset_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                Slider_Level.Value = 3;
            }), new object[] { });
        }
    }
}
