/*
 * A three-step guide overlay on the main window. Each left click on the rectangle moves to the
 * next step: it hides all five message images, then sets the background and message for that step.
 * The click after step 3 raises RequestRemoval so the host can take the overlay away. The checkbox
 * saves the user's choice to stop showing the guide through the driver singleton.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Properties;

namespace ElmeZa.UI.UserControls
{
    /// <summary>
    /// MainGuideControl.xaml 的交互逻辑
    /// </summary>
    public partial class MainGuideControl : UserControl
    {
        private MainWindow MW => (MainWindow)Application.Current.MainWindow;
        /// <summary>
        /// Current guide step; it starts at stepPhaseMin and grows by one on each click.
        /// </summary>
        int stepPhase;
        private const int stepPhaseMin = 1;
        private const int stepPhaseMax = 3;

        public event EventHandler RequestRemoval;
        public MainGuideControl()
        {
            InitializeComponent();
            stepPhase = stepPhaseMin;
        }

        private void MainGuideControl_Loaded(object sender, RoutedEventArgs e)
        {
            // enlarge MainWindow when Guide shows up
            MW.AutoSize(false);
        }

        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Counting first, then hiding, then switching. From step 1 a click gives 2 (Guide02,
            // Msg04) and the next gives 3 (Guide03, Msg05). A third click gives 4, which matches
            // no case, so all messages stay hidden.
            stepPhase++;
            HideAllMsg();
            switch (stepPhase)
            {
                case 2:
                    Img_Main_Guide_Bg.Source = new BitmapImage(new Uri(Properties.Resources.Img_Main_Guide02, UriKind.Absolute));
                    Img_Main_Guide_Msg04.Visibility = Visibility.Visible;
                    break;
                case 3:
                    Img_Main_Guide_Bg.Source = new BitmapImage(new Uri(Properties.Resources.Img_Main_Guide03, UriKind.Absolute));
                    Img_Main_Guide_Msg05.Visibility = Visibility.Visible;
                    break;
            }
            // Fires on every click once stepPhase passes 3, so a host that does not remove the
            // control receives the event again.
            if (stepPhase > stepPhaseMax)
            {
                RequestRemoval?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Hides Msg01 to Msg03 as well, since messages not covered by the switch stay hidden after
        /// the first click.
        /// </summary>
        private void HideAllMsg()
        {
            Img_Main_Guide_Msg01.Visibility = Visibility.Hidden;
            Img_Main_Guide_Msg02.Visibility = Visibility.Hidden;
            Img_Main_Guide_Msg03.Visibility = Visibility.Hidden;
            Img_Main_Guide_Msg04.Visibility = Visibility.Hidden;
            Img_Main_Guide_Msg05.Visibility = Visibility.Hidden;
        }

        private void CheckBox_DisableGuide_Click(object sender, RoutedEventArgs e)
        {
            // Saved on every click, so the stored setting always matches the checkbox.
            bool isDisable = CheckBox_DisableGuide.IsChecked.Value;
            DriverInstance.getInstance().SaveIsDisableMainGuide(isDisable);
        }
    } // end of class MainGuideControl
}
