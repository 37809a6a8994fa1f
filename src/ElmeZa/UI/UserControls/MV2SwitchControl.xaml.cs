/*
 * Turns the MagicVoice2 effect on and off for one audio endpoint through a MagicVoice2Handler. The
 * handler is created in the Loaded handler from AudioEndpointUID, so that property must be set
 * before the control loads, and RefreshEffect and clicks depend on loading having happened.
 * Turning the checkbox on restores the last target saved for the active profile in the shared
 * MagicVoice2 INI file and then enables the effect. Turning it off only disables the effect.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using ElmeZa.UI.EffectControls.MagicVoice2;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.UserControls
{
    /// <summary>
    /// MV2SwitchControl.xaml 的互動邏輯
    /// </summary>
    public partial class MV2SwitchControl : UserControl
    {
        public Guid AudioEndpointUID { get; set; }

        MagicVoice2Handler magicVoice2Handler = null;

        IniFileHelper iniMagicVoice2 = null;

        public MV2SwitchControl()
        {
            InitializeComponent();
            iniMagicVoice2 = DriverInstance.getInstance().iniMagicVoice2;
        }

        private void MV2SwitchControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is created here and not in the constructor because AudioEndpointUID can
            // only be assigned after construction.
            magicVoice2Handler = new MagicVoice2Handler(this.AudioEndpointUID);
            RefeshLang();
            RefreshEffect();
        }

        public void RefeshLang()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Label_EffectName.Content = FindResource("Effect_ShortName_MagicVoiceII").ToString();
                CheckBox_EffectSwitch.ToolTip = FindResource("ToolTip_CheckBox_MV2_Switch").ToString();
            }));
        }

        /// <summary>
        /// Copies the handler's live state into the checkbox. The handler is null until Loaded
        /// runs, so this must not be called earlier.
        /// </summary>
        public void RefreshEffect()
        {
            CheckBox_EffectSwitch.IsChecked = magicVoice2Handler.IsEnabled();
        }

        
        private void EffectSwitch_Click(object sender, RoutedEventArgs e)
        {
            if (CheckBox_EffectSwitch.IsChecked == true)
            {
                // Two reads: first the active profile name from the Settings section, then
                // LastTarget from the section named after that profile. For example,
                // ProfileName=P1 under Settings makes the second read look for LastTarget under
                // section P1.
                string profile = iniMagicVoice2.ReadString("ProfileName", "", "Settings");
                string lastTarget = iniMagicVoice2.ReadString("LastTarget", "", profile);
                switch (lastTarget)
                {
                    case "ManAi":
                        magicVoice2Handler.SetTarget(MagicVoice2Target.ManAi);
                        magicVoice2Handler.SetEnable(true);
                        break;
                    case "WomanAi":
                        magicVoice2Handler.SetTarget(MagicVoice2Target.WomanAi);
                        magicVoice2Handler.SetEnable(true);
                        break;
                    case "Cartoon":
                        magicVoice2Handler.SetTarget(MagicVoice2Target.Cartoon);
                        magicVoice2Handler.SetEnable(true);
                        break;
                    case "Monster":
                        magicVoice2Handler.SetTarget(MagicVoice2Target.Monster);
                       magicVoice2Handler.SetEnable(true);
                        break;
                    case "Man":
                        magicVoice2Handler.SetTarget(MagicVoice2Target.Man);
                        magicVoice2Handler.SetEnable(true);
                        break;
                    case "Woman":
                        magicVoice2Handler.SetTarget(MagicVoice2Target.Woman);
                        magicVoice2Handler.SetEnable(true);
                        break;
                    // An unrecognized or missing target enables the effect without calling
                    // SetTarget.
                    default:
                        magicVoice2Handler.SetEnable(true);
                        break;
                }
            }
            else
            {
                magicVoice2Handler.SetEnable(false);
            }

        }
    }
}
