/*
 * Shows one profile in the list and sends the user's actions on it to the driver singleton. A
 * left-button press on its radio button switches the current profile. The export button saves the
 * profile to a chosen JSON file. The delete button opens a confirmation popup whose answer arrives
 * through DeletePopupControl.Confirmed. A double-click on the checked button shows a text box for
 * renaming, and the rename is applied when focus leaves it. Actions that change the list raise
 * RefreshProfileList, and most actions also refresh the main window's profile button.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Helpers;
using ElmeZa.UI.UserControls.EndpointControl;

namespace ElmeZa.UI.UserControls.GlobalProfile
{
    /// <summary>
    /// ProfileItemControl.xaml 的互動邏輯
    /// </summary>
    public partial class ProfileItemControl : UserControl
    {
        public String profileName { get; set;}
        public Boolean isDefaultProfile { get; set; }

        public Boolean isCurrentProfile { get; set; }

        public event EventHandler RefreshProfileList;

        public ProfileItemControl(string _profileName)
        {
            InitializeComponent();
            this.DataContext = this;

            profileName = _profileName;
            List<string> defaultProfileNames = DriverInstance.getInstance().LoadDefaultProfile();
            // Profiles in the driver's default list, and the literal name "Default", cannot be
            // exported or deleted, so those buttons are hidden.
            if (profileName.Equals("Default") || defaultProfileNames.Any(x => x == profileName))
            {
                isDefaultProfile = true;
                Button_Export.Visibility = Visibility.Hidden;
                Button_Delete.Visibility = Visibility.Hidden;
            }
            if (profileName.Equals(DriverInstance.getInstance().CurrentProfileName))
            {
                isCurrentProfile = true;
            }
        }


        private void ProfileItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The check is queued on the dispatcher so it runs after loading. isCurrentProfile is
            // set only in the constructor, so it reflects which profile was current when this item
            // was created.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (isCurrentProfile)
                {
                    RadioButton_Profile.IsChecked = true;
                }
            }));
        }

        /// <summary>
        /// Handling the preview press switches the driver's profile before the radio button handles
        /// the click. Pressing the profile that is already current does nothing.
        /// </summary>
        private void RadioButton_Profile_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!profileName.Equals(DriverInstance.getInstance().CurrentProfileName))
            {
                DriverInstance.getInstance().ProfileChanged(profileName);
                RefreshProfileButton();
            }
        }

        private void Button_Export_Click(object sender, RoutedEventArgs e)
        {
            String exportPath = string.Empty;
            SaveFileDialog saveFileDialog= new SaveFileDialog();
            saveFileDialog.InitialDirectory = Environment.CurrentDirectory;
            saveFileDialog.FileName = profileName;
            saveFileDialog.Filter = "json files |*.json";
            if (saveFileDialog.ShowDialog() == true)
            {
                exportPath = saveFileDialog.FileName;
                if (!string.IsNullOrEmpty(exportPath))
                {
                    DriverInstance.getInstance().ExportProfile(profileName, exportPath);
                }
            }

        }

        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            DeletePopup.IsOpen = true;
        }

        private void DeletePopup_Opened(object sender, EventArgs e)
        {
            LogHelper.Trace("");
            var controlContent = DeletePopup.Child as DeletePopupControl;
            if (controlContent != null)
            {
                // Removing the handler before adding it keeps a single subscription, even if the
                // popup opens many times with the same child.
                controlContent.Confirmed -= DeletePopupControl_Confirmed;
                controlContent.Confirmed += DeletePopupControl_Confirmed;
            }
        }

        private void DeletePopup_Closed(object sender, EventArgs e)
        {
            LogHelper.Trace("");
        }

        private void DeletePopupControl_Confirmed(object sender, bool isOk)
        {
            // On cancel it only refreshes and closes the popup. On OK, a failed delete returns
            // early, which leaves the popup open and skips the refresh. A successful delete calls
            // BindProfileToDefault with the deleted name and raises RefreshProfileList.
            if (isOk)
            {
                if (DriverInstance.getInstance().DeleteProfile(profileName))
                {
                    DriverInstance.getInstance().BindProfileToDefault(profileName);
                    RefreshProfileList?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    return;
                }
            }
            RefreshProfileButton();
            DeletePopup.IsOpen = false;
        }

        private void RefreshProfileButton()
        {
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            mainWindow.RefreshProfileButton();
        }

        private void RadioButton_Profile_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Renaming is offered only when the double-clicked radio button is already checked.
            bool isChecked = ((RadioButton)sender).IsChecked == true ? true : false;
            if (isChecked)
            {
                TextBox_ProfileName.Text = profileName;
                TextBox_ProfileName.Visibility = Visibility.Visible;
            }
        }

        private void TextBox_ProfileName_LostFocus(object sender, RoutedEventArgs e)
        {
            // If the name is unchanged, the driver is not called. If the driver rejects the
            // rename, the old name stays and the box is still hidden below.
            if (!profileName.Equals(TextBox_ProfileName.Text))
            {
                if (DriverInstance.getInstance().RenameProfile(profileName, TextBox_ProfileName.Text))
                {
                    profileName = TextBox_ProfileName.Text;
                    // The renamed profile is made current through ProfileChanged.
                    DriverInstance.getInstance().ProfileChanged(profileName);

                    TextBox_ProfileName.Visibility = Visibility.Hidden;

                    RefreshProfileList?.Invoke(this, EventArgs.Empty);
                    RefreshProfileButton();
                }
            }
            TextBox_ProfileName.Visibility = Visibility.Hidden;
        }
    }
}
