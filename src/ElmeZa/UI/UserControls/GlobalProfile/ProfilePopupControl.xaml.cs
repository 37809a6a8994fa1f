/*
 * Lists the driver's profiles in a popup, one ProfileItemControl per entry followed by a single
 * ProfileAddControl. The whole list is rebuilt whenever a child raises RefreshProfileList or a
 * JSON profile is imported, so children never patch the list themselves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using ElmeZa.UI.Driver;
using ElmeZa.UI.Helpers;
using ElmeZa.UI.UserControls.EndpointControl;
using ElmeZa.UI.ControlGraphicEffect;

namespace ElmeZa.UI.UserControls.GlobalProfile
{
    /// <summary>
    /// ProfilePopupControl.xaml 的互動邏輯
    /// </summary>
    public partial class ProfilePopupControl : UserControl
    {
        public ProfilePopupControl()
        {
            InitializeComponent();
        }
        private void ProfilePopupControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        public void Refresh()
        {
            LogHelper.Trace();

            // Clearing first keeps repeated refreshes from stacking duplicate rows, and the add
            // control is always appended last.
            Panel_Profiles.Children.Clear();

            foreach (var cfg in DriverInstance.getInstance().ProfileCollection)
            {
                var profile = new ProfileItemControl(cfg.profileName);
                profile.RefreshProfileList += RefreshProfileList;
                Panel_Profiles.Children.Add(profile);
            }

            var add = new ProfileAddControl();
            add.RefreshProfileList += RefreshProfileList;
            Panel_Profiles.Children.Add(add);
        }

        private void RefreshProfileList(object sender, EventArgs e)
        {
            Refresh();
        }

        private void Button_Import_Click(object sender, RoutedEventArgs e)
        {
            string filePath = string.Empty;
            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                InitialDirectory = Environment.CurrentDirectory,
                Filter = "json files |*.json",
            };

            // Cancelling the dialog returns before any import or refresh.
            if (openFileDialog.ShowDialog() != true)
                return;

            filePath = openFileDialog.FileName;

            if (!string.IsNullOrEmpty(filePath))
            {
                DriverInstance.getInstance().ImportProfile(filePath);
            }

            // Rebuilds from the driver's collection, so an imported profile appears as soon as
            // ImportProfile has added it there.
            Refresh();
        }

    }
}
