/*
 * Shows the environment effect of one endpoint, with each part backed by an XearSDK property: an
 * on switch, an environment mode picked by combo box or by four shortcut radio buttons, and a room
 * size of three radio buttons. Every mode change goes through CurrentEnvMode, whether it comes
 * from the combo box, a shortcut button or a refresh. CurrentEnvMode moves the combo box, writes
 * the endpoint only when the cached mode differs, and re-checks the shortcut buttons.
 * RefreshAllControls runs on Loaded and reads the three properties into the controls. The enable
 * switch and the room-size buttons write their own property when clicked.
 */
namespace ElmeZa.UI.EffectControls {
    
    
    /// <summary>
    /// EnvironmentEffectsControl
    /// </summary>
    public partial class EnvironmentEffectsControl : System.Windows.Controls.UserControl, IUsrCtrlProperty {
        
        private System.Guid _audEndptUID;
        
        private const string propertyName_EM_Enable = "Enable_RFX_GFX";
        
        private const string propertyName_EM_Mode = "RFX_ENVIRONMENT";
        
        private const string propertyName_EM_RoomSize = "RFX_ROOMSIZE";
        
        private int _currentEnvMode;
        
        public int CurrentEnvMode {
            get {
                return _currentEnvMode;
            }
            set {
                // The combo box is moved even when the mode is unchanged, so a refresh always
                // resyncs it.
                ComboBox_EnvMode.SelectedIndex = value;
                // A refresh that reads the cached mode writes nothing. One that reads a new mode,
                // such as 23 with 0 cached, also writes 23 back to the endpoint.
                if (_currentEnvMode != value) {
                    _currentEnvMode = value;
                    Zalrerel.XearSDK.CmErr err;
                    Zalrerel.XearSDK.SetProperty(_audEndptUID, propertyName_EM_Mode, _currentEnvMode, out err);
                    CheckModeButton();
                }
            }
        }
        
        public System.Collections.Generic.List<string> propertyNames { get; set; } = new System.Collections.Generic.List<string>();
        
        public EnvironmentEffectsControl(System.Guid audEndptUID) {
            InitializeComponent();
            // InitPropertyNames uses only the name constants, so it may run before the endpoint is
            // stored.
            InitPropertyNames();
            _audEndptUID = audEndptUID;
        }
        
        private void EnvironmentEffectsControl_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            RefreshAllControls();
        }
        
        public void RefreshAllControls() {
            int enable = 0;
            int mode, roomSize;
            Zalrerel.XearSDK.CmErr err;
            if (Zalrerel.XearSDK.GetProperty(_audEndptUID, propertyName_EM_Enable, out enable, out err)) {
                Btn_Enable.IsChecked = enable == 1;
            }
            mode = 0;
            if (Zalrerel.XearSDK.GetProperty(_audEndptUID, propertyName_EM_Mode, out mode, out err)) {
                System.Console.WriteLine("Get propertyName_EM_Mode: {0}", mode);
                CurrentEnvMode = mode;
            }
            roomSize = 0;
            if (Zalrerel.XearSDK.GetProperty(_audEndptUID, propertyName_EM_RoomSize, out roomSize, out err)) {
                // Values 0, 1 and 2 check small, medium and large; any other value leaves the
                // buttons as they are. These returns end the method, so anything added after these
                // checks is skipped for sizes 0 and 1.
                if (roomSize == 0) {
                    RadioButton_RoomSizeSmall.IsChecked = true;
                    return;
                }
                if (roomSize == 1) {
                    RadioButton_RoomSizeMedium.IsChecked = true;
                    return;
                }
                if (roomSize == 2) {
                    RadioButton_RoomSizeLarge.IsChecked = true;
                }
            }
        }
        
        public void InitPropertyNames() {
            propertyNames.Add(propertyName_EM_Enable);
            propertyNames.Add(propertyName_EM_Mode);
            propertyNames.Add(propertyName_EM_RoomSize);
        }
        
        private void Btn_Enable_Click(object sender, System.Windows.RoutedEventArgs e) {
            // An indeterminate check state counts as off.
            int enable = Btn_Enable.IsChecked.GetValueOrDefault() ? 1 : 0;
            Zalrerel.XearSDK.CmErr err;
            Zalrerel.XearSDK.SetProperty(_audEndptUID, propertyName_EM_Enable, enable, out err);
        }
        
        private void Btn_EMRoomSize_Click(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.RadioButton button = sender as System.Windows.Controls.RadioButton;
            if (button != null) {
                // The value written is the button's Tag; a missing or non-numeric Tag throws.
                int roomSize = System.Convert.ToInt32(button.Tag.ToString());
                System.Console.WriteLine("Clicked RoomSize: {0}", roomSize);
                Zalrerel.XearSDK.CmErr err;
                Zalrerel.XearSDK.SetProperty(_audEndptUID, propertyName_EM_RoomSize, roomSize, out err);
            }
        }
        
        private void Btn_EMMode_Click(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.RadioButton button = sender as System.Windows.Controls.RadioButton;
            if (button != null) {
                int mode = System.Convert.ToInt32(button.Tag.ToString());
                System.Console.WriteLine("Clicked ModeButton: {0}", mode);
                // Through the cached mode, so the combo box follows and writes the same mode.
                CurrentEnvMode = mode;
            }
        }
        
        private void ComboBox_EnvMode_DropDownClosed(object sender, System.EventArgs e) {
            // The setter compares again, so the endpoint is written only when the closed list
            // holds a new index.
            if (CurrentEnvMode != ComboBox_EnvMode.SelectedIndex) {
                CurrentEnvMode = ComboBox_EnvMode.SelectedIndex;
            }
        }
        
        private void CheckModeButton() {
            // Queued on the dispatcher, so the buttons change only after the current handler
            // returns.
            this.Dispatcher.BeginInvoke(new System.Action(() => {
                // All four buttons are cleared first, so at most one ends up checked.
                RadioButton_ModeConcertHall.IsChecked = false;
                RadioButton_ModeUnderwater.IsChecked = false;
                RadioButton_ModeBathroom.IsChecked = false;
                RadioButton_ModePsychotic.IsChecked = false;
                // Only modes 8, 23, 4 and 26 have a shortcut button; any other mode leaves all
                // four unchecked and shows only in the combo box.
                if (_currentEnvMode == 8) {
                    RadioButton_ModeConcertHall.IsChecked = true;
                    return;
                }
                if (_currentEnvMode == 23) {
                    RadioButton_ModeUnderwater.IsChecked = true;
                    return;
                }
                if (_currentEnvMode == 4) {
                    RadioButton_ModeBathroom.IsChecked = true;
                    return;
                }
                if (_currentEnvMode == 26) {
                    RadioButton_ModePsychotic.IsChecked = true;
                }
            }));
        }
        
        /// <summary>
        /// Names the room-size values 0 to 2 that RefreshAllControls maps to the three buttons.
        /// </summary>
        private enum Room_Size : int {
            Small = 0,
            Medium = 1,
            Large = 2,
        }
    }
}
