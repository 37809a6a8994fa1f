using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls.MagicVoice2
{
    /// <summary>
    /// The AI voice changer of a capture endpoint: on or off, one target of the classic or AI
    /// voices, and the AI voices' pitch, through MagicVoice2Handler and AiMagicVoice.
    /// </summary>
    public partial class MagicVoice2Control : UserControl, IUsrCtrlProperty
    {
        /// <summary>
        /// Property names this panel reads and writes, filled once by InitPropertyNames from the
        /// constructor.
        /// </summary>
        public List<string> propertyNames { get; set; } = new List<string>();

        private Guid _audEndptUID;

        private MagicVoice2Handler magicVoice2Handler;
        private AiMagicVoice aiMagicVoice;

        private const string propertyName_AIMagicVoice_Enable = "AI_MagicVoice_Enable";
        private const string propertyName_AIMagicVoice_TargetIndex = "AI_MagicVoice_TargetIndex";
        private const string propertyName_AIMagicVoice_Pitch = "AI_MagicVoice_Pitch";
        private const string propertyName_MagicVoice_Enable = "Enable_MAGICVOICE";
        private const string propertyName_MagicVoice_Selection = "MagicVoice_Selection";

        public MagicVoice2Control(Guid audioEndpointUID)
        {
            InitializeComponent();
            _audEndptUID = audioEndpointUID;
            magicVoice2Handler = new MagicVoice2Handler(audioEndpointUID);
            aiMagicVoice = new AiMagicVoice(audioEndpointUID);
            ucWarningDialog.iniFile = DriverInstance.getInstance().iniMagicVoice2;
            InitPropertyNames();
        }

        /// <summary>
        /// A fresh AiMagicVoice on every load, since IsAvailable also fails on an error an earlier
        /// call left behind. The warning is not shown once its "do not show again" was checked.
        /// </summary>
        private void MagicVoice2Control_Loaded(object sender, RoutedEventArgs e)
        {
            aiMagicVoice = new AiMagicVoice(_audEndptUID);
            bool isAvailable = aiMagicVoice.IsAvailable();
            Panel_AI.IsEnabled = isAvailable;
            if (!isAvailable && ucWarningDialog.iniFile.ReadString("WarningDialog", "false", "DoNotShowAgain") != "true")
            {
                ucWarningDialog.SetErrorDescText(aiMagicVoice.GetLastErrorString());
                ucWarningDialog.Visibility = Visibility.Visible;
            }
            RefreshAllControls();
        }

        /// <summary>
        /// The target is the AI one while the AI voice is on, else the classic selection; a value
        /// of no button leaves none checked.
        /// </summary>
        public void RefreshAllControls()
        {
            Btn_Enable.IsChecked = magicVoice2Handler.IsEnabled();

            int outputValue = 0;
            Zalrerel.XearSDK.CmErr ecErr;
            MagicVoice2Target target = MagicVoice2Target.None;
            if (aiMagicVoice.IsEnabled())
            {
                target = aiMagicVoice.GetTarget();
            }
            else if (Zalrerel.XearSDK.GetProperty(_audEndptUID, propertyName_MagicVoice_Selection, out outputValue, out ecErr))
            {
                target = (MagicVoice2Target)outputValue;
            }
            foreach (RadioButton radioButton in TargetRadioButtons())
            {
                // Setting IsChecked in code does not raise Click, so nothing is written back.
                radioButton.IsChecked = (TargetOf(radioButton) == target);
            }

            // Raises ValueChanged, which writes the same pitch back.
            Slider_Pitch.Value = aiMagicVoice.GetPitch();
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_AIMagicVoice_Enable);
            propertyNames.Add(propertyName_AIMagicVoice_TargetIndex);
            propertyNames.Add(propertyName_AIMagicVoice_Pitch);
            propertyNames.Add(propertyName_MagicVoice_Enable);
            propertyNames.Add(propertyName_MagicVoice_Selection);
        }

        private RadioButton[] TargetRadioButtons()
        {
            return new[] { RadioButton_Monster, RadioButton_Cartoon, RadioButton_Man, RadioButton_Woman, RadioButton_ManAi, RadioButton_WomanAi, RadioButton_BoyAi, RadioButton_GirlAi };
        }

        /// <summary>
        /// The Tag of each target button is its MagicVoice2Target value.
        /// </summary>
        private static MagicVoice2Target TargetOf(RadioButton radioButton)
        {
            return (MagicVoice2Target)int.Parse(radioButton.Tag.ToString());
        }

        #region on Magic Voice II UI

        /// <summary>
        /// On applies the checked target, then enables its changer; off disables both changers.
        /// </summary>
        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            if (Btn_Enable.IsChecked == true)
            {
                RadioButton checkedButton = TargetRadioButtons().FirstOrDefault(x => x.IsChecked == true);
                if (checkedButton != null)
                {
                    magicVoice2Handler.SetTarget(TargetOf(checkedButton));
                }
                magicVoice2Handler.SetEnable(true);
            }
            else
            {
                magicVoice2Handler.SetEnable(false);
            }
        }

        /// <summary>
        /// While on, the new target's changer is enabled and the other one disabled; while off,
        /// the target is only kept for the next enable.
        /// </summary>
        private void Btn_Target_Click(object sender, RoutedEventArgs e)
        {
            magicVoice2Handler.SetTarget(TargetOf(sender as RadioButton));
            if (Btn_Enable.IsChecked == true)
            {
                magicVoice2Handler.SetEnable(true);
            }
        }

        private void Slider_Pitch_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Rounded to tenths, the SDK's unit, so a snapped value such as 2.2999 is written as 23.
            aiMagicVoice.SetPitchValue(Math.Round(e.NewValue, 1));
        }

        #endregion on Magic Voice II UI

    }
}
