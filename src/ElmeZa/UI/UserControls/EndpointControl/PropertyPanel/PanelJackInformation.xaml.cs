/*
 * Shows one endpoint's jack details: its names through data binding, an icon and tooltip picked
 * from the jack type, and a badge that marks the endpoint as a default device. The constructor
 * copies the names from the JackDeviceInfo. Loaded sets the icon once and then calls UpdateUI.
 * UpdateUI only refreshes the default-device badge, so other code can call it again after the
 * default device changes. Label size changes switch a marquee scroll on or off.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using static Zalrerel.XearSDK;
using System.Windows.Media.Animation;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;

namespace ElmeZa.UI.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// Interaction logic for PanelJackInformation.xaml
    /// </summary>
    public partial class PanelJackInformation : UserControl
    {
        /// <summary>
        /// Copied from the device info in the constructor; as a plain auto-property it raises no
        /// change notification, so a later assignment does not reach an existing binding.
        /// </summary>
        public string displayName { get; set; } = null;

        public string controllerDisplayName { get; set; } = null;

        /// <summary>
        /// Supplies jack type, data flow and the endpoint UID used in SDK queries; it must be
        /// non-null, because the constructor dereferences it at once.
        /// </summary>
        private JackDeviceInfo _devInfo = null;

        public PanelJackInformation( JackDeviceInfo devInfo )
        {
            InitializeComponent();
            // Pointing DataContext at the control itself lets the XAML bind directly to
            // displayName and controllerDisplayName.
            this.DataContext = this;

            _devInfo = devInfo;

            displayName = _devInfo.displayName;
            controllerDisplayName = _devInfo.controllerDisplayName;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The jack icon depends only on fixed device info, so it is set once here, while
            // UpdateUI covers the badge that can change.
            InitJackIcon();

            UpdateUI();
        }


        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }


        public void UpdateUI()
        {
            RefreshDefaultDeviceIcon();
        }
                

        private void InitJackIcon()
        {
            // A known jack type picks its icon from the switch, and a type with no case leaves the
            // XAML's default source. Only CJT_Unknown falls back to data flow: a capture endpoint
            // gets the microphone icon and any other flow gets the speaker icon.
            if( _devInfo.jackType != CmJackType.CJT_Unknown )
            {
                //set jack icon by jackType
                switch( _devInfo.jackType )
                {
                case CmJackType.CJT_Speaker:
                case CmJackType.CJT_SpeakerQuarter:
                case CmJackType.CJT_DesktopSpeaker:
                case CmJackType.CJT_EchoSuppressingSpeakerphone:
                case CmJackType.CJT_SpeakerPhone:
                    Img_JackIcon.Source = (System.Windows.Media.ImageSource)this.FindResource("Img_JackSpeaker");
                    break;

                case CmJackType.CJT_Headphone:
                case CmJackType.CJT_FrontHeadphone:
                    Img_JackIcon.Source = (System.Windows.Media.ImageSource)this.FindResource("Img_JackHeadphone");
                    break;

                case CmJackType.CJT_Headset:
                case CmJackType.CJT_CommunicationSpeaker:
                    Img_JackIcon.Source = (System.Windows.Media.ImageSource)this.FindResource("Img_JackHeadset");
                    break;

                case CmJackType.CJT_Microphone:
                case CmJackType.CJT_DesktopMicrophone:
                case CmJackType.CJT_FrontMic:
                case CmJackType.CJT_MicrophoneArray:
                    Img_JackIcon.Source = (System.Windows.Media.ImageSource)this.FindResource("Img_JackMicrophone");
                    break;

                case CmJackType.CJT_SPDIF:
                    Img_JackIcon.Source = (System.Windows.Media.ImageSource)this.FindResource("Img_JackDigital");
                    break;

                case CmJackType.CJT_Line:
                case CmJackType.CJT_AUX:
                // The RCA S/PDIF input uses the line-in icon, not the digital icon used for
                // CJT_SPDIF.
                case CmJackType.CJT_SPDIFInRCA:
                    Img_JackIcon.Source = (System.Windows.Media.ImageSource)this.FindResource("Img_JackLineIn");
                    break;

                case CmJackType.CJT_HDMI:
                    Img_JackIcon.Source = (System.Windows.Media.ImageSource)this.FindResource("Img_JackHDMI");
                    break;

                case CmJackType.CJT_CDPlayer:
                    Img_JackIcon.Source = (System.Windows.Media.ImageSource)this.FindResource("Img_CDPlayer");
                    break;

                case CmJackType.CJT_StereoMix:
                    Img_JackIcon.Source = (System.Windows.Media.ImageSource)this.FindResource("Img_JackStereoMix");
                    break;

                }
            }
            else if ( _devInfo.dataFlow == CmDataFlow.CDF_Capture )
            {
                Img_JackIcon.Source = (System.Windows.Media.ImageSource)this.FindResource("Img_JackMicrophone");
            }
            else
            {
                Img_JackIcon.Source = (System.Windows.Media.ImageSource)this.FindResource("Img_JackSpeaker");
            }

            //set jack icon tooltip text
            Img_JackIcon.ToolTip = this.FindResource($"ToolTip_Icon_{_devInfo.jackType.ToString()}");
        }

        public void RefreshDefaultDeviceIcon()
        {
            // 0 means not default, 1 means default multimedia device, 2 means default
            // communication device; it stays 0 when the SDK query fails.
            int TypeOfDefault = 0;
                  

            // Both roles are queried in one call, and the result array follows the order of the
            // role array: index 0 is multimedia and index 1 is communication.
            if (GetProperty(_devInfo.audEndptUID, "DefaultDevice", out int[] defaultStates, out CmErr err, new CmDefaultRole[] { CmDefaultRole.CDR_Multimedia, CmDefaultRole.CDR_Communication }))
            {
                if (defaultStates[1] == 1)
                {
                    TypeOfDefault = 2;
                }

                // Multimedia is checked after communication so that it wins when both apply:
                // states {1, 1} give 1, and states {0, 1} give 2.
                if (defaultStates[0] == 1)
                {
                    TypeOfDefault = 1;
                }
            }
                        

            // The synchronous Invoke lets this method run off the UI thread, and the caller waits
            // until the badge has been applied.
            this.Dispatcher.Invoke(() =>
            {
                if (TypeOfDefault == 0)//Not default endpoint
                {
                    // Hidden rather than Collapsed keeps the badge's layout space, so nearby
                    // elements do not shift.
                    Img_DefaultDevice.Visibility = Visibility.Hidden;
                }
                else if (TypeOfDefault == 1)//CDR_Multimedia
                {
                    Img_DefaultDevice.Visibility = Visibility.Visible;
                    Img_DefaultDevice.Source = (System.Windows.Media.ImageSource)this.FindResource("Img_DefaultDevice");
                }
                else if (TypeOfDefault == 2)//For communication
                {
                    Img_DefaultDevice.Visibility = Visibility.Visible;
                    Img_DefaultDevice.Source = (System.Windows.Media.ImageSource)this.FindResource("Img_DefaultCommunicationDevice");
                }
            });
        }

        /// <summary>
        /// The marquee runs only while the label is wider than its Canvas parent; a label with any
        /// other parent is ignored.
        /// </summary>
        private void Label_SizeChanged( object sender, SizeChangedEventArgs e )
        {
            Label label = (Label)sender;
            Canvas MarqueeControl = label.Parent as Canvas;
            if (MarqueeControl != null)
            {
                UIEffect.MarqueeAnimation(label.ActualWidth > MarqueeControl.Width, label);
            }
        }
    }

}
