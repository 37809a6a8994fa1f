/*
 * A list row for one auto-switch template. It binds its name and bound profile to itself and loads
 * the template's icon once it is loaded. It can open the template's settings in a modal window or
 * delete the template through the driver singleton. After either action it raises RefreshPanel, so
 * the containing panel can rebuild its rows from the updated configuration.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ElmeZa.UI.ControlWindow;
using ElmeZa.UI.ControlWindow.Content.AutoSwitch;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.Profiles;

namespace ElmeZa.UI.UserControls
{
    /// <summary>
    /// AutoSwitchItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class AutoSwitchItemControl : UserControl
    {
        /// <summary>
        /// The template this row shows; both the settings dialog and the delete call work on this
        /// same object.
        /// </summary>
        AutoSwitchTemplate template;
        public event EventHandler RefreshPanel;
        public string widgetName { get ; set; }
        public string bindingProfileName { get; set; }
        public AutoSwitchItemControl(AutoSwitchTemplate template)
        {
            InitializeComponent();
            this.DataContext = this;
            this.template = template;
            this.widgetName = template.widgetName;
            this.bindingProfileName = template.bindingProfileName;
        }

        private void AutoSwitchItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The driver resolves the stored icon name to a path; if no file exists there, the
            // image keeps whatever source the markup gives it.
            string iconPath = DriverInstance.getInstance().LoadAutoSwitchIcon(template.icon);
            if (File.Exists(iconPath))
            {
                BitmapImage img = new BitmapImage();
                img.BeginInit();
                // OnLoad reads the whole file during EndInit, so the file is not held open.
                // IgnoreImageCache makes a changed file at the same path load fresh. Freeze makes
                // the bitmap immutable.
                img.CacheOption = BitmapCacheOption.OnLoad;
                img.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                img.UriSource = new Uri(iconPath, UriKind.Absolute);
                img.EndInit();
                img.Freeze();
                Image_AppIcon.Source = img;
            }
        }

        private void Button_AutoSwitchSetting_Click(object sender, RoutedEventArgs e)
        {
            Window originOwner = Window.GetWindow(this);
            SubWindow autoSwitchSetting = new SubWindow(new AutoSwitchSettingControl(template, false), false);
            // Centers the dialog on the main window. Example: a main window 800 wide at Left 100
            // and a dialog 400 wide give an offset of 200, so the dialog's Left is 300.
            double _left = (Application.Current.MainWindow.Width - autoSwitchSetting.Width) / 2;
            double _top = (Application.Current.MainWindow.Height - autoSwitchSetting.Height) / 2;
            autoSwitchSetting.Left = Application.Current.MainWindow.Left + _left;
            autoSwitchSetting.Top = Application.Current.MainWindow.Top + _top;
            autoSwitchSetting.Owner = originOwner;
            // ShowDialog blocks until the dialog closes, so the refresh below sees any changes it
            // saved.
            autoSwitchSetting.ShowDialog();
            autoSwitchSetting = null;

            // Returns activation and focus to the window that hosts this row once the modal dialog
            // has closed.
            originOwner.Activate();
            originOwner.Focus();

            RefreshPanel?.Invoke(this, EventArgs.Empty);
        }

        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            DriverInstance.getInstance().DeleteAutoSwitchConfig(template);
            RefreshPanel?.Invoke(this, EventArgs.Empty);
        }
    }
}
