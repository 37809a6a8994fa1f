/*
 * Represents one profile in the profile list as a radio button with an optional delete button. The
 * constructor derives the display name from the key and marks the built-in Default, Gaming and
 * Music profiles, which never get a delete button. It also flags the entry that matches the
 * driver's active profile, and Loaded then applies these flags to the visual elements. Pressing
 * the radio button switches the driver to this profile. The delete button opens a confirmation
 * popup, and its answer either removes the profile and asks the list to rebuild, or just closes
 * the popup.
 */
using TordaVan.Driver;
using TordaVan.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TordaVan.UserControls.GlobalProfile
{
    /// <summary>
    /// ProfileItemControl.xaml 的互動邏輯
    /// </summary>
    public partial class ProfileItemControl : UserControl
    {
        public string profileDisplayName { get; set; }
        public bool isDefaultProfile { get; set; }
        public bool isCurrentProfile { get; set; }

        /// <summary>
        /// The full key in the driver's profile collection, as passed to ProfileChanged and
        /// DeleteProfile; profileDisplayName holds only its last segment.
        /// </summary>
        private string profileName;

        public event EventHandler RefreshProfileList;

        public ProfileItemControl(string _profileName)
        {
            this.InitializeComponent();
            // Setting DataContext to the control itself makes its public properties available to
            // bindings in its XAML.
            this.DataContext = this;

            this.profileName = _profileName;
            this.profileDisplayName = _profileName.Substring(_profileName.LastIndexOf('_') + 1);

            if (this.profileDisplayName.Equals("Default") || this.profileDisplayName.Equals("Gaming") || this.profileDisplayName.Equals("Music"))
            {
                this.isDefaultProfile = true;
            }

            if (this.profileName.Equals(DriverInstance.getInstance().CurrentProfileName))
            {
                this.isCurrentProfile = true;
            }
        }

        private void ProfileItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.isDefaultProfile)
                {
                    this.Button_Delete.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.Button_Delete.Visibility = Visibility.Visible;
                }

                if (this.isCurrentProfile)
                {
                    this.RadioButton_Profile.IsChecked = true;
                }
            }));
        }

        /// <summary>
        /// Private methods
        /// </summary>
        private void RadioButton_Profile_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handling the preview press acts before the radio button toggles, and pressing the
            // already active profile does nothing.
            if (!this.profileName.Equals(DriverInstance.getInstance().CurrentProfileName))
            {
                DriverInstance.getInstance().ProfileChanged(this.profileName);

                this.RefreshProfileButton();
            }
        }

        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            this.DeletePopup.IsOpen = true;
        }

        private void DeletePopup_Opened(object sender, EventArgs e)
        {
            LogHelper.Trace("", "DeletePopup_Opened");

            DeletePopupControl control = this.DeletePopup.Child as DeletePopupControl;
            if (control != null)
            {
                // Opened fires every time the popup opens. Removing the handler before adding it
                // keeps a single subscription, so one answer never runs the handler twice.
                control.Confirmed -= this.DeletePopupControl_Confirmed;
                control.Confirmed += this.DeletePopupControl_Confirmed;
            }
        }

        private void DeletePopup_Closed(object sender, EventArgs e)
        {
            LogHelper.Trace("", "DeletePopup_Closed");
        }

        private void DeletePopupControl_Confirmed(object sender, bool isOk)
        {
            if (isOk)
            {
                // Delete profile in behind
                if (!DriverInstance.getInstance().DeleteProfile(this.profileName))
                {
                    // A failed delete returns early, which leaves the popup open and the list
                    // unchanged.
                    return;
                }

                // Call mainWindow function to recount profiles number
                this.RefreshProfileList?.Invoke(this, EventArgs.Empty);
            }

            // Reached after a cancel or a successful delete; both refresh the main window's
            // profile button and close the popup.
            this.RefreshProfileButton();
            this.DeletePopup.IsOpen = false;
        }

        private void RefreshProfileButton()
        {
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            mainWindow.RefreshProfileButton();
        }
    }
}
