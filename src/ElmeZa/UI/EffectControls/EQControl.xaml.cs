/*
 * Shows the equalizer panel of one endpoint as a thin shell over EQViewModel. The constructor
 * makes the view model and sets it as DataContext, so the bindings reach its switch and band
 * indexer. The Loaded event and the interface members pass straight on to the view model, as do
 * the preset clicks and the save button.
 */
namespace ElmeZa.UI.EffectControls {
    
    
    /// <summary>
    /// EQControl
    /// </summary>
    public partial class EQControl : System.Windows.Controls.UserControl, IUsrCtrlProperty {
        
        private readonly EQViewModel _viewModel;
        
        public System.Collections.Generic.List<string> propertyNames {
            get {
                return _viewModel.propertyNames;
            }
            // The setter discards the assigned list, so propertyNames always returns the view
            // model's list.
            set {
            }
        }
        
        public EQControl(System.Guid audEndptUID) {
            InitializeComponent();
            _viewModel = new EQViewModel(audEndptUID);
            this.DataContext = _viewModel;
        }
        
        private void EQControl_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            _viewModel.RefreshAllControls();
        }
        
        public void RefreshAllControls() {
            _viewModel.RefreshAllControls();
        }
        
        public void InitPropertyNames() {
            _viewModel.InitPropertyNames();
        }
        
        private void RadioButton_Preset_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Each preset button's Tag is its preset index; a missing or non-numeric Tag throws
            // from Convert.
            _viewModel.ApplyPreset(System.Convert.ToInt32(((System.Windows.FrameworkElement)sender).Tag));
        }
        
        private void Button_Save_Click(object sender, System.Windows.RoutedEventArgs e) {
            _viewModel.SaveCustom(TextBox_EQProfileName.Text);
        }
    }
}
