/*
 * Builds the list of profiles shown in the profile popup. It adds one item per key in the driver's
 * profile collection, in the collection's enumeration order, followed by the control for adding a
 * profile. Every child subscribes to the same handler, which rebuilds the whole panel whenever a
 * profile is added or deleted.
 */
using TordaVan.ControlGraphicEffect;
using TordaVan.Driver;
using TordaVan.Helpers;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TordaVan.UserControls.GlobalProfile
{
    /// <summary>
    /// ProfilePopupControl.xaml 的互動邏輯
    /// </summary>
    public partial class ProfilePopupControl : UserControl
    {
        public ProfilePopupControl()
        {
            this.InitializeComponent();
        }

        private void ProfilePopupControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void Refresh()
        {
            LogHelper.Trace("", "Refresh");
            // Clearing first drops the old items, so a rebuild never shows an entry twice.
            this.Panel_Profiles.Children.Clear();

            foreach (KeyValuePair<string, Dictionary<string, Driver.Profiles.ProfileTemplate>> pair in DriverInstance.getInstance().ProfileCollection)
            {
                ProfileItemControl profileControl = new ProfileItemControl(pair.Key);
                profileControl.RefreshProfileList += this.RefreshProfileList;
                this.Panel_Profiles.Children.Add(profileControl);
            }

            ProfileAddControl addControl = new ProfileAddControl();
            addControl.RefreshProfileList += this.RefreshProfileList;
            this.Panel_Profiles.Children.Add(addControl);
        }

        private void RefreshProfileList(object sender, EventArgs e)
        {
            this.Refresh();
        }
    }
}
