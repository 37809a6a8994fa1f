/*
 * A WPF control that edits an endpoint's voice clarity enable flag, level and noise-suppression
 * level through Zalrerel.XearSDK. On Loaded the three properties are read into a toggle and two
 * sliders. Every slider change is written straight back, so both the reset buttons and the refresh
 * reach the SDK through the ValueChanged handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// XearVoiceClarityControl.xaml 的互動邏輯
    /// </summary>
    public partial class XearVoiceClarityControl : UserControl, IUsrCtrlProperty
    {
        System.Guid _audEndptUID;

        const string propertyName_VoiceClarity_Enable = "Enable_VOICECLARITY_LFX";
        const string propertyName_VoiceClarity_Level = "VOICECLARITY_LEVEL";
        const string propertyName_VoiceClarity_NoisesuppLevel = "VOICECLARITY_NOISESUPP_LEVEL";

        public XearVoiceClarityControl(System.Guid audioEndpointUID)
        {
            InitializeComponent();

            _audEndptUID = audioEndpointUID;

            InitPropertyNames();
        }
        public List<string> propertyNames { get; set; } = new List<string>();
        private void XearVoiceClarityControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();

        }

        /// <summary>
        /// Setting a slider's Value here raises ValueChanged when the value differs, which writes
        /// the value just read back to the SDK. A failed read leaves that control unchanged.
        /// </summary>
        public void RefreshAllControls()
        {
            int nEnable = 0;
            Zalrerel.XearSDK.CmErr err;
            if (Zalrerel.XearSDK.GetProperty(_audEndptUID, propertyName_VoiceClarity_Enable, out nEnable, out err))
            {
                this.Btn_Enable.IsChecked = (nEnable == 1) ? true : false;
            }

            int nLevel = 0;
            if (Zalrerel.XearSDK.GetProperty(_audEndptUID, propertyName_VoiceClarity_Level, out nLevel, out err))
            {
                this.Slider_Level.Value = nLevel;
            }

            int nNS = 0;
            if (Zalrerel.XearSDK.GetProperty(_audEndptUID, propertyName_VoiceClarity_NoisesuppLevel, out nNS, out err))
            {
                this.Slider_NS.Value = nNS;
            }

        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_VoiceClarity_Enable);
            propertyNames.Add(propertyName_VoiceClarity_Level);
            propertyNames.Add(propertyName_VoiceClarity_NoisesuppLevel);

        }

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            int nStatus;
            nStatus = Btn_Enable.IsChecked == true ? 1 : 0;
            Zalrerel.XearSDK.CmErr err;
            Zalrerel.XearSDK.SetProperty(_audEndptUID, propertyName_VoiceClarity_Enable, nStatus, out err);
        }

        private void Slider_Level_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates, so 2.7 is sent as 2. WPF coerces Value into the slider's
            // Minimum–Maximum range before this handler sees it.
            int nLevel = (int)e.NewValue;
            Zalrerel.XearSDK.CmErr err;
            Zalrerel.XearSDK.SetProperty(_audEndptUID, propertyName_VoiceClarity_Level, nLevel, out err);
        }

        /// <summary>
        /// Queues the slider back to 3; the write happens in Slider_Level_ValueChanged. If the
        /// slider is already at 3, no event fires and nothing is sent.
        /// </summary>
        private void Btn_Reset_Level_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Slider_Level.Value = 3;
            }));
        }

        private void Slider_NS_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int nLevel = (int)e.NewValue;
            Zalrerel.XearSDK.CmErr err;
            Zalrerel.XearSDK.SetProperty(_audEndptUID, propertyName_VoiceClarity_NoisesuppLevel, nLevel, out err);
        }

        /// <summary>
        /// Same reset pattern, to 0. ValueChanged performs the write only when the value actually
        /// changes.
        /// </summary>
        private void Btn_Reset_NS_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Slider_NS.Value = 0;
            }));
        }
    }
}
