/*
 * Creates a new sound profile from the typed name, after checking that the name is neither empty
 * nor already used. The name is compared with the display part of every key in the driver's
 * profile collection, which is the text after the last underscore, so "Driver_Default" blocks the
 * name "Default". On success the driver adds the profile and RefreshProfileList tells the owning
 * list to rebuild. On failure a message appears in the error label and the driver is not called.
 */
using TordaVan.Driver;
using TordaVan.Driver.Profiles;
using TordaVan.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TordaVan.UserControls.GlobalProfile
{
    /// <summary>
    /// ProfileAddControl.xaml 的互動邏輯
    /// </summary>
    public partial class ProfileAddControl : UserControl
    {
        /// <summary>
        /// Raised only after a profile has been added, so the owning popup can rebuild its items.
        /// </summary>
        public event EventHandler RefreshProfileList;

        public ProfileAddControl()
        {
            this.InitializeComponent();
        }

        private void ProfileAddControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Private Methods
        /// </summary>
        private void Button_AddProfile_Click(object sender, RoutedEventArgs e)
        {
            string newProfileName = this.TextBox_ProfileName.Text;

            if (!string.IsNullOrEmpty(newProfileName))
            {
                bool isProfileNameExist = false;
                // Check profile name is exist or not
                foreach (string profileName in DriverInstance.getInstance().ProfileCollection.Keys)
                {
                    string profileDisplayName = profileName.Substring(profileName.LastIndexOf('_') + 1);
                    // string.Equals with one argument is ordinal and case-sensitive, so "default"
                    // does not clash with "Default".
                    if (profileDisplayName.Equals(newProfileName))
                    {
                        isProfileNameExist = true;
                        break;
                    }
                }

                if (!isProfileNameExist)
                {
                    LogHelper.Info("Save Profile: " + newProfileName);
                    DriverInstance.getInstance().AddNewProfile(newProfileName);
                    this.RefreshProfileList?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    LogHelper.Warning("Profile already exist: " + newProfileName);
                    this.ShowErrorText("Name already exist !");
                }
            }
            else
            {
                LogHelper.Warning("Profile name is empty");
                this.ShowErrorText("Name can NOT empty !");
            }
        }

        private void ShowErrorText(string errorMsg)
        {
            // The label update goes through the dispatcher so that it runs on the UI thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Label_Error.Content = errorMsg;
            }));
        }
    }
}
