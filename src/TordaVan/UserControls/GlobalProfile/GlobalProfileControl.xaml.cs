/*
 * Shows the name of the active sound profile on a button and passes clicks on that button to the
 * main window. Refresh reads the driver's current profile key and keeps only the text after its
 * last underscore. It shows "Current" instead whenever the driver reports that the profile has
 * changed since it was picked. The label is set through the dispatcher, so Refresh can be called
 * from any thread.
 */
using TordaVan.Driver;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TordaVan.UserControls.GlobalProfile
{
    /// <summary>
    /// GlobalProfileControl.xaml 的互動邏輯
    /// </summary>
    public partial class GlobalProfileControl : UserControl
    {
        public GlobalProfileControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// PublicMethod
        /// </summary>
        public void Refresh()
        {
            this.RefreshCurrentProfile();
        }

        private void GlobalProfileControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Private Methods
        /// </summary>
        private void RefreshCurrentProfile()
        {
            // Get Profile Name from CurrentProfileName
            // ex: CurrentNameName = "Driver_Default" → ["Driver"]["Default"] → "Default"
            string currentProfile = DriverInstance.getInstance().CurrentProfileName;
            // A key with no underscore gives LastIndexOf -1, so the start index becomes 0 and the
            // whole key is kept.
            currentProfile = currentProfile.Substring(currentProfile.LastIndexOf('_') + 1);
            if (DriverInstance.getInstance().isProfileChanged)
            {
                currentProfile = "Current";
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Label_ProfileName.Content = currentProfile;
            }));
        }

        private void Button_Profile_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            mainWindow.Button_GlobalProfile_Click(this, e);
        }
    }
}
