using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ElmeZa.UI.EffectControls.RecordingEffect
{
    /// <summary>
    /// The recording effect of a capture endpoint: on or off, and one of AI noise reduction,
    /// compressor or LDR, through RecordingEffectHandler.
    /// </summary>
    public partial class RecordingEffectControl : UserControl, IUsrCtrlProperty
    {
        /// <summary>
        /// The four properties RecordingEffectHandler switches, filled once by InitPropertyNames
        /// from the constructor.
        /// </summary>
        public List<string> propertyNames { get; set; } = new List<string>();

        private Guid _audEndptUID;

        private RecordingEffectHandler recordingEffectHandler;

        private const string propertyName_AINR_Enable = "AI_NR_Enable";
        private const string propertyName_Compressor_Enable = "Enable_COMPRESSOR_GFX";
        private const string propertyName_NoiseGate_Enable = "Enable_NOISEGATE_GFX";
        private const string propertyName_LDR_Enable = "Enable_LDR_GFX";

        public RecordingEffectControl(Guid audioEndpointUID)
        {
            InitializeComponent();
            _audEndptUID = audioEndpointUID;
            recordingEffectHandler = new RecordingEffectHandler(audioEndpointUID);
            InitPropertyNames();
        }

        private void RecordingEffectControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
        }

        /// <summary>
        /// Shows the mode whose property is on; while the effect is off, the last mode switched on.
        /// </summary>
        public void RefreshAllControls()
        {
            Btn_Enable.IsChecked = recordingEffectHandler.IsEnabled();

            RecordingEffectMode mode = recordingEffectHandler.GetLastMode();
            if (IsPropertyOn(propertyName_AINR_Enable)) mode = RecordingEffectMode.AINR;
            else if (IsPropertyOn(propertyName_Compressor_Enable)) mode = RecordingEffectMode.Compressor;
            else if (IsPropertyOn(propertyName_LDR_Enable)) mode = RecordingEffectMode.LDR;

            // Setting IsChecked in code does not raise Click, so nothing is written back.
            switch (mode)
            {
                case RecordingEffectMode.AINR: RadioButton_AINR.IsChecked = true; break;
                case RecordingEffectMode.Compressor: RadioButton_Compressor.IsChecked = true; break;
                case RecordingEffectMode.LDR: RadioButton_LDR.IsChecked = true; break;
            }
        }

        private bool IsPropertyOn(string propertyName)
        {
            int value;
            Zalrerel.XearSDK.CmErr ecErr;
            return Zalrerel.XearSDK.GetProperty(_audEndptUID, propertyName, out value, out ecErr) && value == 1;
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_AINR_Enable);
            propertyNames.Add(propertyName_Compressor_Enable);
            propertyNames.Add(propertyName_NoiseGate_Enable);
            propertyNames.Add(propertyName_LDR_Enable);
        }

        #region on Recording Effect UI

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            recordingEffectHandler.SetMode(Btn_Enable.IsChecked == true ? recordingEffectHandler.GetLastMode() : RecordingEffectMode.None);
        }

        /// <summary>
        /// The Tag is the RecordingEffectMode value; choosing a mode switches the effect on with it.
        /// </summary>
        private void Btn_Mode_Click(object sender, RoutedEventArgs e)
        {
            recordingEffectHandler.SetMode((RecordingEffectMode)int.Parse((sender as RadioButton).Tag.ToString()));
            Btn_Enable.IsChecked = true;
        }

        #endregion on Recording Effect UI

    }
}
