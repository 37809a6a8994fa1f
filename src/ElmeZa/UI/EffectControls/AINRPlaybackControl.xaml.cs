using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// AI noise reduction of a render endpoint; AINRCaptureControl shows it over a capture
    /// endpoint's two properties.
    /// </summary>
    public partial class AINRPlaybackControl : UserControl, IUsrCtrlProperty
    {
        /// <summary>
        /// Property names this panel reads and writes, filled once by InitPropertyNames from the
        /// constructor.
        /// </summary>
        public List<string> propertyNames { get; set; } = new List<string>();

        private Guid _audEndptUID;

        // property for AI Noise Reduction UI
        private readonly string propertyName_AINR_Enable;
        private readonly string propertyName_AINR_Level;
        private const int defaultAINRLevel = 0;

        public AINRPlaybackControl(Guid audioEndpointUID) : this(audioEndpointUID, "AI_Playback_NR_Enable", "AI_Playback_NR_Level")
        {
        }

        internal AINRPlaybackControl(Guid audioEndpointUID, string enableName, string levelName)
        {
            InitializeComponent();
            _audEndptUID = audioEndpointUID;
            propertyName_AINR_Enable = enableName;
            propertyName_AINR_Level = levelName;
            InitPropertyNames();
        }

        private void AINRPlaybackControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
        }

        public void RefreshAllControls()
        {
            int outputValue = 0;
            Zalrerel.XearSDK.CmErr ecErr;
            // A failed read leaves its control as it was; the slider assignment raises
            // ValueChanged, which writes the same value back.
            if (Zalrerel.XearSDK.GetProperty(_audEndptUID, propertyName_AINR_Enable, out outputValue, out ecErr))
            {
                Btn_Enable.IsChecked = (outputValue == 1);
            }

            var level = 0;
            if (Zalrerel.XearSDK.GetProperty(_audEndptUID, propertyName_AINR_Level, out level, out ecErr))
            {
                Slider_Level.Value = level;
            }
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_AINR_Enable);
            propertyNames.Add(propertyName_AINR_Level);
        }

        #region on AI Noise Reduction UI

        /// <summary>
        /// Writes the enable flag, then mirrors it to the device over HID.
        /// </summary>
        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            int propertyValue = (Btn_Enable.IsChecked == true ? 1 : 0);
            Zalrerel.XearSDK.CmErr ecErr;
            Zalrerel.XearSDK.SetProperty(_audEndptUID, propertyName_AINR_Enable, propertyValue, out ecErr);
            DriverInstance.getInstance().SetHIDStatus(_audEndptUID, propertyName_AINR_Enable, (byte)propertyValue);
        }

        private void Slider_Level_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int propertyValue = (int)e.NewValue;
            Zalrerel.XearSDK.CmErr ecErr;
            Zalrerel.XearSDK.SetProperty(_audEndptUID, propertyName_AINR_Level, propertyValue, out ecErr);
        }

        private void Btn_Reset_Level_Click(object sender, RoutedEventArgs e)
        {
            // The reset goes through the slider so ValueChanged does the endpoint write.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                Slider_Level.Value = defaultAINRLevel;
            }));
        }

        #endregion on AI Noise Reduction UI

    }
}
