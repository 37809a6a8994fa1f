/*
 * A WPF control that shows and edits one audio endpoint's surround headphone settings through
 * Zalrerel.XearSDK, and plays test sounds for eight channels. On Loaded it reads the enable, mode
 * and room size properties into a toggle and two radio groups. Clicks write single integers back
 * to the same property names, and the enable click also forwards the status through
 * DriverInstance. The channel checkboxes share one MediaPlayer: checking one locks the other seven
 * until playback ends or it is unchecked, and then every box is re-enabled and cleared.
 */
using System;
using System.Collections.Generic;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// XearSurroundHeadphoneControl.xaml 的互動邏輯
    /// </summary>
    public partial class XearSurroundHeadphoneControl : System.Windows.Controls.UserControl, IUsrCtrlProperty
    {
        /// <summary>
        /// Set once in the constructor and passed to every SDK and HID call in this control.
        /// </summary>
        System.Guid _audEndptUID;

        /// <summary>
        /// One player serves all eight test checkboxes, so opening a new channel file replaces
        /// whatever it held before.
        /// </summary>
        System.Windows.Media.MediaPlayer mediaPlayer;

        /// <summary>
        /// Each entry must equal the x:Name of a CheckBox in the XAML, because the helper loops
        /// cast FindName's result and set properties on it directly.
        /// </summary>
        List<string> testCheckBoxNameList = new List<string>() { "CheckBox_L","CheckBox_R","CheckBox_C","CheckBox_W", "CheckBox_LB","CheckBox_RB","CheckBox_LS","CheckBox_RS"};

        const string propertyName_SurroundHeadphone_Enable = "Enable_CONLAB_HPSPK_LFX";
        const string propertyName_SurroundHeadphone_Mode = "CONLAB_HPSPK_MODE";
        const string propertyName_SurroundHeadphone_Roomsize = "CONLAB_HPSPK_ROOMSIZE";
        /// <summary>
        /// UseHP is only ever written, as 1 on each enable click; RefreshAllControls does not read
        /// it back.
        /// </summary>
        const string propertyName_SurroundHeadphone_UseHP = "CONLAB_HPSPK_USEHP";

        public XearSurroundHeadphoneControl(System.Guid audEndptUID)
        {
            InitializeComponent();


            _audEndptUID = audEndptUID;

            mediaPlayer = new System.Windows.Media.MediaPlayer();

            InitPropertyNames();

        }

        /// <summary>
        /// Starts empty and is filled once by the constructor; each further call to
        /// InitPropertyNames appends the four names again.
        /// </summary>
        public List<string> propertyNames { get; set; } = new List<string>();
        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control is re-added to the
        /// tree, and each time the UI is re-read from the device.
        /// </summary>
        private void XearSurroundHeadphoneControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();

        }

        /// <summary>
        /// When a read fails, the enable toggle keeps its current state, while mode falls back to
        /// Music/Gaming and room size to Medium. A value the switch does not list, such as mode 5,
        /// leaves that radio group unchanged.
        /// </summary>
        public void RefreshAllControls()
        {
            int nEnable = 0;
            Zalrerel.XearSDK.CmErr err;
            if (Zalrerel.XearSDK.GetProperty(_audEndptUID, propertyName_SurroundHeadphone_Enable, out nEnable, out err))
            {
                // Only 1 counts as enabled; 0 or any other value unchecks the toggle.
                this.Btn_Enable.IsChecked = (nEnable == 1) ? true : false;
            }


            int nSelection = 0;
            if (Zalrerel.XearSDK.GetProperty(_audEndptUID, propertyName_SurroundHeadphone_Mode, out nSelection, out err))
            {
                switch (nSelection)
                {
                    case 0: RadioButton_MusicGamingMode.IsChecked = true; break;
                    case 1: RadioButton_MovieMode.IsChecked = true; break;
                }
            }
            else
            {
                RadioButton_MusicGamingMode.IsChecked = true;
            }


            int nRoomSizeSelection = 0;
            if (Zalrerel.XearSDK.GetProperty(_audEndptUID, propertyName_SurroundHeadphone_Roomsize, out nRoomSizeSelection, out err))
            {
                switch (nRoomSizeSelection)
                {
                    case 0: RadioButton_RoomSizeLarge.IsChecked = true; break;
                    case 1: RadioButton_RoomSizeMedium.IsChecked = true; break;
                    case 2: RadioButton_RoomSizeSmall.IsChecked = true; break;
                }
            }
            else
            {
                RadioButton_RoomSizeMedium.IsChecked = true;
            }

        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_SurroundHeadphone_Enable);
            propertyNames.Add(propertyName_SurroundHeadphone_Mode);
            propertyNames.Add(propertyName_SurroundHeadphone_Roomsize);
            propertyNames.Add(propertyName_SurroundHeadphone_UseHP);

        }
        /// <summary>
        /// An unchecked or indeterminate (null) toggle sends 0. UseHP is set to 1 on both enable
        /// and disable. The err results are not checked, so the HID status is sent even if an SDK
        /// write fails.
        /// </summary>
        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            int nStatus;
            nStatus = Btn_Enable.IsChecked == true ? 1 : 0;
            Zalrerel.XearSDK.CmErr err;
            Zalrerel.XearSDK.SetProperty(_audEndptUID, propertyName_SurroundHeadphone_Enable, nStatus, out err);
            int nUseHP = 1;
            Zalrerel.XearSDK.SetProperty(_audEndptUID, propertyName_SurroundHeadphone_UseHP, nUseHP, out err);

            // The same 0/1 status is also passed as a byte to the driver's HID layer under the
            // enable property name.
            DriverInstance.getInstance().SetHIDStatus(_audEndptUID, propertyName_SurroundHeadphone_Enable, (byte)nStatus);
        }

        private void Btn_SurroundHeadphoneMode_Click(object sender, RoutedEventArgs e)
        {
            // The radio button's Tag text is sent as the mode, so Tags must match
            // RefreshAllControls' mapping of 0 to Music/Gaming and 1 to Movie; a non-numeric Tag
            // makes int.Parse throw.
            int nRadioButtonType = int.Parse((sender as System.Windows.Controls.RadioButton).Tag.ToString());
            Zalrerel.XearSDK.CmErr err;
            Zalrerel.XearSDK.SetProperty(_audEndptUID, propertyName_SurroundHeadphone_Mode, nRadioButtonType, out err);
        }

        private void Btn_SurroundHeadphoneRoomSize_Click(object sender, RoutedEventArgs e)
        {
            // Tags must follow the read mapping: 0 Large, 1 Medium, 2 Small.
            int nRadioButtonRoomSize = int.Parse((sender as System.Windows.Controls.RadioButton).Tag.ToString());
            Zalrerel.XearSDK.CmErr err;
            Zalrerel.XearSDK.SetProperty(_audEndptUID, propertyName_SurroundHeadphone_Roomsize, nRadioButtonRoomSize, out err);
        }

        /// <summary>
        /// Runs both as the MediaEnded handler and directly with null arguments when a box is
        /// unchecked; the arguments are unused.
        /// </summary>
        private void StopTestSound(object sender, EventArgs e)
        {
            mediaPlayer.Stop();
            this.EnableTestButton();
            this.UnCheckedTestButton();

        }


        /// <summary>
        /// Checking a box plays its channel; unchecking it stops playback early.
        /// </summary>
        private void CheckBox_Speaker_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (sender as CheckBox);

            if (cb.IsChecked == true)
            {
                // Locks the other seven boxes so that only one channel plays at a time. For
                // example, clicking CheckBox_C leaves only CheckBox_C enabled.
                this.DisableTestButton(cb.Name);
                string testSoundPath = string.Empty;
                // Tag 0–7 selects the file. Any other number leaves the path empty, which leads to
                // the else branch below.
                switch (int.Parse(cb.Tag.ToString()))
                {
                    //L
                    case 0:
                        testSoundPath = String.Format(System.AppDomain.CurrentDomain.BaseDirectory + "Resources\\Sound\\SurroundHeadphone\\0_L.wav");
                        break;
                    //R
                    case 1:
                        testSoundPath = String.Format(System.AppDomain.CurrentDomain.BaseDirectory + "Resources\\Sound\\SurroundHeadphone\\1_R.wav");
                        break;
                    //C
                    case 2:
                        testSoundPath = String.Format(System.AppDomain.CurrentDomain.BaseDirectory + "Resources\\Sound\\SurroundHeadphone\\2_C.wav");
                        break;
                    //W
                    case 3:
                        testSoundPath = String.Format(System.AppDomain.CurrentDomain.BaseDirectory + "Resources\\Sound\\SurroundHeadphone\\3_W.wav");
                        break;
                    //LB
                    case 4:
                        testSoundPath = String.Format(System.AppDomain.CurrentDomain.BaseDirectory + "Resources\\Sound\\SurroundHeadphone\\4_LB.wav");
                        break;
                    //RB
                    case 5:
                        testSoundPath = String.Format(System.AppDomain.CurrentDomain.BaseDirectory + "Resources\\Sound\\SurroundHeadphone\\5_RB.wav");
                        break;
                    //LS
                    case 6:
                        testSoundPath = String.Format(System.AppDomain.CurrentDomain.BaseDirectory + "Resources\\Sound\\SurroundHeadphone\\6_LS.wav");
                        break;
                    //RS
                    case 7:
                        testSoundPath = String.Format(System.AppDomain.CurrentDomain.BaseDirectory + "Resources\\Sound\\SurroundHeadphone\\7_RS.wav");
                        break;
                }
                // If the path is empty or the file is missing, the lockout and the check are
                // undone so the user can try another channel.
                if (testSoundPath != string.Empty && System.IO.File.Exists(testSoundPath))
                {
                    mediaPlayer.Open(new Uri(testSoundPath));

                    // Subscribed once: the handler from an earlier play is removed first.
                    mediaPlayer.MediaEnded -= new EventHandler(this.StopTestSound);
                    mediaPlayer.MediaEnded += new EventHandler(this.StopTestSound);


                    mediaPlayer.Play();


                }
                else
                {
                    EnableTestButton();
                    cb.IsChecked = false;
                }
            }
            else
            {
                StopTestSound(null, null);
            }
        }


        /// <summary>
        /// Re-enables all eight boxes, including the one that was playing.
        /// </summary>
        private void EnableTestButton()
        {
            for (int i = 0; i < this.testCheckBoxNameList.Count; i++)
            {
                CheckBox testCb = this.FindName(this.testCheckBoxNameList[i]) as CheckBox;
                testCb.IsEnabled = true;
            }
        }

        /// <summary>
        /// The named box stays enabled so it can still be unchecked to stop playback.
        /// </summary>
        private void DisableTestButton(string controlName)
        {
            for (int i = 0; i < this.testCheckBoxNameList.Count; i++)
            {
                if (controlName != this.testCheckBoxNameList[i])
                {
                    CheckBox testCb = this.FindName(this.testCheckBoxNameList[i]) as CheckBox;
                    testCb.IsEnabled = false;
                }

            }
        }


        /// <summary>
        /// Clears every box; this is called after playback ends so that no channel still looks
        /// active.
        /// </summary>
        private void UnCheckedTestButton()
        {
            for (int i = 0; i < this.testCheckBoxNameList.Count; i++)
            {
                CheckBox testCb = this.FindName(this.testCheckBoxNameList[i]) as CheckBox;
                testCb.IsChecked = false;
            }
        }
    }
}
