/*
 * Shows and edits one endpoint's vigilance setting, a value with an Enable flag and a Mode that
 * XearSDK reads and writes as a whole under the name "VigilanceMode". The VM field holds the
 * current copy: RefreshAllControls loads it, or falls back to disabled and unknown, then sets the
 * checkbox and a radio button. Each click handler changes one field of VM and writes the whole
 * value back, so the other field keeps its last value. The property name is also listed in
 * propertyNames for IUsrCtrlProperty.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Zalrerel;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// Interaction logic for VigilanceModeControl.xaml
    /// </summary>
    public partial class VigilanceModeControl : UserControl, IUsrCtrlProperty
    {
        private Guid _audEndptUID;
        private const string propertyName_VigilanceMode = "VigilanceMode";
        private XearSDK.VigilanceMode VM;
        public List<string> propertyNames { get; set; } = new List<string>();
        public VigilanceModeControl(Guid audEndptUID)
        {
            InitializeComponent();
            _audEndptUID = audEndptUID;

            InitPropertyNames();
        }
        /// <summary>
        /// Loaded can fire again each time the control re-enters the visual tree, and each time the
        /// device value is read anew.
        /// </summary>
        private void VigilanceModeControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
        }
        public void RefreshAllControls()
        {
            XearSDK.CmErr rCmErr;
            if (XearSDK.GetProperty(_audEndptUID, propertyName_VigilanceMode, out XearSDK.VigilanceMode _VM, out rCmErr))
            {
                VM = _VM;
            }
            else
            {
                VM.Enable = false;
                VM.Mode = XearSDK.CmVigilanceMode.CVT_Unknown; 
            }
            Btn_Enable.IsChecked = VM.Enable;
            // Each known mode checks one radio button; any mode outside the three handled shows
            // button 0.
            switch (VM.Mode)
            {
                case XearSDK.CmVigilanceMode.CVT_Unknown:
                    RadioButton_VigilanceMode_0.IsChecked = true;
                    break;
                case XearSDK.CmVigilanceMode.CVT_Omni:
                    RadioButton_VigilanceMode_1.IsChecked = true;
                    break;
                case XearSDK.CmVigilanceMode.CVT_Rear:
                    RadioButton_VigilanceMode_2.IsChecked = true;
                    break;
                default:
                    RadioButton_VigilanceMode_0.IsChecked = true;
                    break;
            }
        }
        /// <summary>
        /// Each call appends again, so a second call would list the name twice; the constructor
        /// calls it once.
        /// </summary>
        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_VigilanceMode);
        }

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            VM.Enable = (bool)(sender as CheckBox).IsChecked;
            Zalrerel.XearSDK.CmErr rCmErr;
            Zalrerel.XearSDK.SetProperty(_audEndptUID, propertyName_VigilanceMode, VM, out rCmErr);
          
        }
        private void RadioButton_VigilanceMode_Checked(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold the integer value of a CmVigilanceMode.
            XearSDK.CmVigilanceMode _mode = (XearSDK.CmVigilanceMode)Convert.ToInt32((sender as RadioButton).Tag);
            VM.Mode = _mode;
            Zalrerel.XearSDK.CmErr rCmErr;
            Zalrerel.XearSDK.SetProperty(_audEndptUID, propertyName_VigilanceMode, VM, out rCmErr);
        }
    }
}
