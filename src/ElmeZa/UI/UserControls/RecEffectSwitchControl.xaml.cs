/*
 * Turns the recording effect on and off for one audio endpoint by setting the mode of a
 * RecordingEffectHandler, where RecordingEffectMode.None means off. The handler is built in the
 * Loaded handler from AudioEndpointUID, so RefreshEffect and clicks depend on loading having
 * happened. Turning the checkbox on restores the last mode from the Settings section of the shared
 * recording-effect INI file.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using ElmeZa.UI.EffectControls.RecordingEffect;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.UserControls
{
    /// <summary>
    /// RecEffectSwitchControl.xaml 的互動邏輯
    /// </summary>
    public partial class RecEffectSwitchControl : UserControl
    {
        public Guid AudioEndpointUID { get; set; }

        RecordingEffectHandler recordingEffectHandler = null;

        IniFileHelper iniRecordingEffect = null;

        public RecEffectSwitchControl()
        {
            InitializeComponent();
            iniRecordingEffect = DriverInstance.getInstance().iniRecordingEffect;
        }

        private void RecEffectSwitchControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.recordingEffectHandler = new RecordingEffectHandler(this.AudioEndpointUID);
            RefeshLang();
            RefreshEffect();
        }

        public void RefeshLang()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Label_EffectName.Content = FindResource("Effect_ShortName_REC_Effect").ToString();
                CheckBox_EffectSwitch.ToolTip = FindResource("ToolTip_CheckBox_REC_Switch").ToString();

            }));
        }

        public void RefreshEffect()
        {
            // The checkbox mirrors IsEnabled, not the stored mode. Loaded calls this once, and
            // outside callers can call it again to bring the checkbox back in sync.
            if (this.recordingEffectHandler.IsEnabled())
            {
                CheckBox_EffectSwitch.IsChecked = true;
            }
            else
            {
                CheckBox_EffectSwitch.IsChecked = false;
            }
        }

        private void EffectSwitch_Click(object sender, RoutedEventArgs e)
        {
            if (CheckBox_EffectSwitch.IsChecked == true)
            {
                // Unlike the MagicVoice2 switch, the mode is read from the fixed Settings section
                // and not from a profile's section.
                string lastMode = iniRecordingEffect.ReadString("LastMode", "", "Settings");
                if (lastMode == "Compressor")
                {
                    recordingEffectHandler.SetMode(RecordingEffectMode.Compressor);
                }
                else if (lastMode == "LDR")
                {
                    recordingEffectHandler.SetMode(RecordingEffectMode.LDR);
                }
                else if (lastMode == "AINR")
                {
                    recordingEffectHandler.SetMode(RecordingEffectMode.AINR);
                }
                else
                {
                    // Any other or missing value falls back to Compressor, so turning the switch
                    // on always selects a mode other than None.
                    recordingEffectHandler.SetMode(RecordingEffectMode.Compressor);
                }
            }
            else
            {
                // Off is expressed only as mode None; no separate enable call is made.
                recordingEffectHandler.SetMode(RecordingEffectMode.None);
            }

        }
    }
}
