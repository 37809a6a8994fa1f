/*
 * Adds a named profile from the text box after checking that the name is not empty and is not
 * already in the driver's profile collection. On success it asks the driver to add the profile,
 * raises RefreshProfileList so a listener can rebuild the list, and refreshes the main window's
 * profile button. On failure it stores a localized message and opens the error popup, whose Opened
 * handler copies that message into its ErrorPopupControl child.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.Profiles;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.UserControls.GlobalProfile
{
    /// <summary>
    /// ProfileAddControl.xaml 的互動邏輯
    /// </summary>
    public partial class ProfileAddControl : UserControl
    {
        /// <summary>
        /// Carries the message from ShowErrorText to Popup_AddError_Opened, where it is handed to
        /// the popup's child.
        /// </summary>
        String errorMsg = string.Empty;

        public event EventHandler RefreshProfileList;

        public ProfileAddControl()
        {
            InitializeComponent();
        }

        private void ProfileAddControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Button_AddProfile_Click(object sender, RoutedEventArgs e)
        {
            string profileName = TextBox_ProfileName.Text;
            if (!string.IsNullOrEmpty(profileName))
            {
                // The duplicate check is an exact, case-sensitive string match, so "Work" and
                // "work" count as different names.
                bool exist = DriverInstance.getInstance().ProfileCollection.Find(x => x.profileName == profileName) != null;
                if (!exist)
                {
                    LogHelper.Info("Save Profile: " + profileName);
                    DriverInstance.getInstance().AddNewProfile(profileName);
                    RefreshProfileList?.Invoke(this, EventArgs.Empty);
                    RefreshProfileButton();
                }
                else
                {
                    LogHelper.Warning("Profile already exist: " + profileName);
                    // Falls back to English text when the resource key is missing or is not a
                    // string.
                    ShowErrorText(profileName + " " + (TryFindResource("Label_AddError_SameName") as string ?? "already exist !"));
                }
            }
            else
            {
                LogHelper.Warning("Profile name is empty");
                ShowErrorText(TryFindResource("Label_AddError_Empty") as String ?? "Name can NOT empty !");
            }

        }

        private void ShowErrorText(string errorMsg)
        {
            this.errorMsg = errorMsg;
            Popup_AddError.IsOpen = true;
        }

        private void RefreshProfileButton()
        {
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            mainWindow.RefreshProfileButton();
        }

        private void Popup_AddError_Opened(object sender, EventArgs e)
        {
            // The message reaches the child only if the popup's child is an ErrorPopupControl;
            // otherwise the popup opens without one.
            var controlContent = Popup_AddError.Child as ErrorPopupControl;
            if (controlContent != null)
            {
                controlContent.ErrorMsg = errorMsg;
                controlContent.RefreshMsg();
            }
        }
    }
}
