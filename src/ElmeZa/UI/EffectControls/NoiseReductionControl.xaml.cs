/*
 * Mirrors a capture endpoint's noise-reduction properties in a toggle and a level slider. On load,
 * RefreshAllControls reads both properties through XearSDK into the controls. User changes write
 * them back. The slider's ValueChanged is the only place the level is written, so the refresh, the
 * reset button and a drag all reach the endpoint the same way.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// Noise reduction of a capture endpoint.
    /// </summary>
    public partial class NoiseReductionControl : UserControl, IUsrCtrlProperty
    {
        public List<string> propertyNames { get; set; } = new List<string>();

        private Guid _audEndptUID;

        // property for Noise Reduction UI
        private const string propertyName_NR_Enable = "Enable_NR_GFX";
        private const string propertyName_NR_Level = "NR_LEVEL";
        /// <summary>
        /// The profiles' default level.
        /// </summary>
        private const int defaultNRLevel = 15;

        public NoiseReductionControl(Guid audioEndpointUID)
        {
            InitializeComponent();
            _audEndptUID = audioEndpointUID;
            // Called only here, so the list holds each of the two names once; a second call would
            // add them again.
            InitPropertyNames();
        }

        private void NoiseReductionControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
        }

        public void RefreshAllControls()
        {
            int outputValue = 0;
            Zalrerel.XearSDK.CmErr ecErr;
            // A failed read leaves its control as it was; the slider assignment raises
            // ValueChanged, which writes the same value back.
            if (Zalrerel.XearSDK.GetProperty(_audEndptUID, propertyName_NR_Enable, out outputValue, out ecErr))
            {
                // Any value other than 1, such as 0 or 2, shows the toggle as off.
                Btn_Enable.IsChecked = (outputValue == 1);
            }

            var level = 0;
            if (Zalrerel.XearSDK.GetProperty(_audEndptUID, propertyName_NR_Level, out level, out ecErr))
            {
                Slider_Level.Value = level;
            }
        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_NR_Enable);
            propertyNames.Add(propertyName_NR_Level);
        }

        #region on Noise Reduction UI

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            int propertyValue = (Btn_Enable.IsChecked == true ? 1 : 0);
            Zalrerel.XearSDK.CmErr ecErr;
            Zalrerel.XearSDK.SetProperty(_audEndptUID, propertyName_NR_Enable, propertyValue, out ecErr);
        }

        private void Slider_Level_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates toward zero, so a slider value of 14.7 writes 14.
            int propertyValue = (int)e.NewValue;
            Zalrerel.XearSDK.CmErr ecErr;
            Zalrerel.XearSDK.SetProperty(_audEndptUID, propertyName_NR_Level, propertyValue, out ecErr);
        }

        private void Btn_Reset_Level_Click(object sender, RoutedEventArgs e)
        {
            // The reset goes through the slider so ValueChanged does the endpoint write.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // This runs later on the UI thread. If the slider already reads 15, ValueChanged
                // is not raised, and nothing is written.
                Slider_Level.Value = defaultNRLevel;
            }));
        }

        #endregion on Noise Reduction UI

    }
}
