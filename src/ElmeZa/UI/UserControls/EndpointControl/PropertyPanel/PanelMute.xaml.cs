/*
 * Provides a mute toggle for one endpoint, using the capture or playback style chosen in the
 * constructor by data flow. UpdateUI reads the SDK's MutingState into the checkbox, and a click
 * writes the checkbox state back. The control shows a mute change made elsewhere only after
 * UpdateUI is called again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using static Zalrerel.XearSDK;

namespace ElmeZa.UI.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// Interaction logic for PanelMute.xaml
    /// </summary>
    public partial class PanelMute : UserControl
    {
        /// <summary>
        /// The endpoint whose MutingState is read and written.
        /// </summary>
        private Guid _endpointUID;

        public PanelMute( CmDataFlow dataFlow, Guid endpointUID )
        {
            InitializeComponent();

            _endpointUID = endpointUID;

            InitMuteButtonIcon( dataFlow );
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }


        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void InitMuteButtonIcon( CmDataFlow dataFlow )
        {
            if( dataFlow == CmDataFlow.CDF_Capture )
            {
                this.Button_Mute.Style = (Style)this.FindResource("CheckBox_MuteCapture_Style");
            }
            else
            {
                this.Button_Mute.Style = (Style)this.FindResource("CheckBox_MutePlayback_Style");
            }
        }

        public void UpdateUI()
        {
            CmErr err;
            // Only the value 1 checks the box, and any other value unchecks it; BeginInvoke lets
            // callers on other threads update the box without blocking.
            if (Zalrerel.XearSDK.GetProperty(_endpointUID, "MutingState", out int outDat, out err))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Button_Mute.IsChecked = outDat == 1;
                }));
            }
            else
            {
                Console.WriteLine("Get MutingState Failed.");
            }
        }

        private void Button_Mute_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, so only true maps to 1, while false or null both write 0.
            Zalrerel.XearSDK.SetProperty(_endpointUID, "MutingState", Button_Mute.IsChecked == true ? 1 : 0, out CmErr err);
        }
    }
}
