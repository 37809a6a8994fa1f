/*
 * A WPF control holding a single on/off toggle for one audio endpoint. On Loaded it reads the
 * enable property from Zalrerel.XearSDK into the toggle, and each click writes the toggle back as
 * 1 or 0.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// XearSurroundMaxControl.xaml 的互動邏輯
    /// </summary>
    public partial class XearSurroundMaxControl : UserControl, IUsrCtrlProperty
    {
        System.Guid _audEndptUID;

        const string propertyName_XSM_Enable = "Enable_Channel_COPY_LFX";

        public XearSurroundMaxControl(System.Guid audEndptUID)
        {
            InitializeComponent();
            InitPropertyNames();

            _audEndptUID = audEndptUID;
        }

        public List<string> propertyNames { get; set; } = new List<string>();
        private void XearSurroundMaxControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
        }

        public void RefreshAllControls()
        {
            int nEnable = 0;
            Zalrerel.XearSDK.CmErr err;
            // If the read fails the toggle keeps its state; a value other than 1 unchecks it.
            if (Zalrerel.XearSDK.GetProperty(_audEndptUID, propertyName_XSM_Enable, out nEnable, out err))
            {
                this.Btn_Enable.IsChecked = (nEnable == 1) ? true : false;
            }

        }

        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_XSM_Enable);

        }
        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            int nStatus;
            // An unchecked or indeterminate toggle sends 0; the err result is not checked.
            nStatus = Btn_Enable.IsChecked == true ? 1 : 0;
            Zalrerel.XearSDK.CmErr err;
            Zalrerel.XearSDK.SetProperty(_audEndptUID, propertyName_XSM_Enable, nStatus, out err);
        }
    }
}
