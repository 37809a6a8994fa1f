/*
 * Inline warning panel that hides itself on Close and stores the "do not show again" checkbox
 * state through an optional INI helper.
 */
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.EffectControls.MagicVoice2
{
    /// <summary>
    /// WarningDialog.xaml 的交互逻辑
    /// </summary>
    public partial class WarningDialog : UserControl
    {
        public IniFileHelper iniFile { get; set; }
        public WarningDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replaces the title with a fixed Error label and shows the given text as the description.
        /// </summary>
        public void SetErrorDescText(string desc)
        {
            lblTitle.Content = "Error";
            lblDesc.Content = desc;
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }

        private void DoNotShow_Click(object sender, RoutedEventArgs e)
        {
            // The state is stored as the text "true" or "false". Without a helper set, the choice
            // is not saved.
            string bChecked = chkDoNotShowAgain.IsChecked == true ? "true" : "false";
            if (iniFile != null)
            {
                iniFile.Write("WarningDialog", bChecked, "DoNotShowAgain");
            }
        }
    }
}
