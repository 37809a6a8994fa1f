/*
 * Switches the microphone recording effect on or off for one audio endpoint. AudioEndpointUID must
 * be set before the control loads, because Loaded creates the effect handler with it and reads the
 * current enabled state into the checkbox. Turning the switch on restores the mode saved as
 * LastMode in the Settings section of the recording-effect ini file. Turning it off sets the mode
 * to None.
 */
using TordaVan.Driver;
using TordaVan.EffectControls.RecordingEffect;
using TordaVan.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TordaVan.UserControls
{
    public partial class RecEffectSwitchControl : UserControl
    {
        /// <summary>
        /// Created in Loaded, so RefreshEffect and the switch handler rely on the control having
        /// loaded first.
        /// </summary>
        private RecordingEffectHandler recordingEffectHandler;
        private IniFileHelper iniRecordingEffect;

        public Guid AudioEndpointUID { get; set; }

        public RecEffectSwitchControl()
        {
            this.InitializeComponent();
            this.iniRecordingEffect = DriverInstance.getInstance().iniRecordingEffect;
        }

        private void RecEffectSwitchControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.recordingEffectHandler = new RecordingEffectHandler(this.AudioEndpointUID);
            this.RefreshEffect();
        }

        /// <summary>
        /// Reloads both texts from the current resources, so a language change shows without
        /// rebuilding the control.
        /// </summary>
        public void RefeshLang()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Label_EffectName.Content = this.FindResource("Effect_ShortName_REC_Effect").ToString();
                this.CheckBox_EffectSwitch.ToolTip = this.FindResource("ToolTip_CheckBox_REC_Switch").ToString();
            }));
        }

        public void RefreshEffect()
        {
            this.CheckBox_EffectSwitch.IsChecked = this.recordingEffectHandler.IsEnabled();
        }

        private void EffectSwitch_Click(object sender, RoutedEventArgs e)
        {
            if (this.CheckBox_EffectSwitch.IsChecked == true)
            {
                // Restore the last used recording mode
                string lastMode = this.iniRecordingEffect.ReadString("LastMode", "", "Settings");
                switch (lastMode)
                {
                    case "LDR":
                        this.recordingEffectHandler.SetMode(RecordingEffectMode.LDR);
                        break;
                    case "AINR":
                        this.recordingEffectHandler.SetMode(RecordingEffectMode.AINR);
                        break;
                    // Matching is exact, so "LDR" selects LDR, while a missing key or any other
                    // text, such as "ldr", falls back to Compressor.
                    default:
                        this.recordingEffectHandler.SetMode(RecordingEffectMode.Compressor);
                        break;
                }
            }
            else
            {
                this.recordingEffectHandler.SetMode(RecordingEffectMode.None);
            }
        }
    }
}
