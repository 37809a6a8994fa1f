/*
 * Edits one auto-switch entry: an app name, an executable path, an icon and a linked sound
 * profile. On load it fills the profile choices from the driver's profile names and shows any saved
 * icon. The browse and icon buttons only change the preview. Save copies the text boxes into
 * widgetName and appPath, validates them, and writes them and the chosen profile into the shared
 * template. It then stores the icon as a PNG, adds the template to the driver's collection only
 * for a new entry, persists the collection and closes the hosting window.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.Profiles;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.ControlWindow.Content.AutoSwitch
{
    /// <summary>
    /// AutoSwitchSettingControl.xaml 的互動邏輯
    /// </summary>
    public partial class AutoSwitchSettingControl : UserControl
    {
        /// <summary>
        /// Save writes into this object. Only when isNewConfig is true is it handed to
        /// AddNewAutoSwitchConfig, so an existing entry is changed through this reference.
        /// </summary>
        private AutoSwitchTemplate template;
        /// <summary>
        /// These hold the name and path as they were when the editor opened. ValidateInputs runs
        /// the uniqueness checks only for a value that differs from them, so an unchanged entry is
        /// never rejected for clashing with itself.
        /// </summary>
        private String oldWidgetName = "";
        private String oldAppPath = "";
        private bool isNewConfig = false;
        public AutoSwitchSettingControl(AutoSwitchTemplate template, bool isNewConfig = false)
        {
            InitializeComponent();
            this.Name = "AutoSwitchSettingControl";

            this.template = template;
            widgetName = template.widgetName;
            appPath = template.appPath;
            // Set after the two values, so the text boxes' bindings show the entry being edited.
            this.DataContext = this;
            this.isNewConfig = isNewConfig;
            oldWidgetName = widgetName;
            oldAppPath = appPath;
        }

        public string widgetName { get; set; }
        public string appPath { get; set; }

        private void AutoSwitchSettingControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Profiles are listed before the icon loads. This call also resets
            // template.bindingProfileName to Default when its profile is no longer listed.
            InitBindingProfile();
            //===========================================
            // 讀取圖標
            //===========================================
            String file = DriverInstance.getInstance().LoadAutoSwitchIcon(template.icon);
            // The image stays empty when the returned path has no file.
            if (File.Exists(file))
            {
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                // OnLoad reads the whole file during EndInit and releases it, so
                // SaveAutoSwitchIconAsPng can later overwrite the same PNG. IgnoreImageCache makes
                // a re-saved file at the same path load fresh instead of from WPF's cache.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bmp.UriSource = new Uri(file, UriKind.Absolute);
                bmp.EndInit();
                bmp.Freeze();
                Image_AppIcon.Source = bmp;
            }
            //==========================================
        }

        private void Button_Browser_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "選擇執行檔",
                Filter = "Executable (*.exe)|*.exe|All files (*.*)|*.*",
                Multiselect = false,
                CheckFileExists = true,
                CheckPathExists = true,
                DereferenceLinks = true
            };
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                String file = dialog.FileName;
                // Example: choosing C:\Games\Foo.exe sets the name to Foo, the path to the full
                // path and the preview to the program's icon, replacing anything typed before.
                file = System.IO.Path.GetFullPath(file);
                this.TextBox_WidgetName.Text = Path.GetFileNameWithoutExtension(file);
                this.TextBox_AppPath.Text = file;
                this.Image_AppIcon.Source = Helpers.IconHelper.GetExeIcon(file, true);
            }
        }

        private void Button_Save_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The text boxes are copied into the properties first, because ValidateInputs and the
            // uniqueness checks read the properties, not the controls.
            widgetName = this.TextBox_WidgetName.Text;
            appPath = this.TextBox_AppPath.Text;
            // On failure an error border is shown, nothing in the template changes and the window
            // stays open.
            if (!ValidateInputs())
            {
                return;
            }

            template.widgetName = widgetName;
            template.appPath = appPath;
            // Without a selection the entry falls back to the profile name Default.
            if (this.ComboBox_Profile.SelectedItem != null)
            {
                template.bindingProfileName = this.ComboBox_Profile.SelectedItem.ToString();
            }
            else
            {
                template.bindingProfileName = "Default";
            }
            // The icon file is named after the executable's full path, so C:\Games\Foo.exe becomes
            // C__Games_Foo.png and two Foo.exe in different folders keep their own icons. It must
            // be set before the save call below, which writes the preview image under that name.
            template.icon = string.Join("_", Path.ChangeExtension(appPath, "png").Split(Path.GetInvalidFileNameChars()));
            DriverInstance.getInstance().SaveAutoSwitchIconAsPng(Image_AppIcon.Source, template.icon);//保存圖標
            // An existing entry is already reached through template, so only a new one is added
            // before the whole collection is written out.
            if (isNewConfig)
            {
                DriverInstance.getInstance().AddNewAutoSwitchConfig(template);
            }
            DriverInstance.getInstance().SaveAutoSwitchConfig();
            // Closing the hosting window returns control to the ShowDialog caller in the list.
            System.Windows.Window win = System.Windows.Window.GetWindow(this);
            win.Close();
        }

        private void InitBindingProfile()
        {
            List<String> nameList = DriverInstance.getInstance().ProfileCollection.Select(x => x.profileName).ToList();
            this.ComboBox_Profile.ItemsSource = nameList;
            // An entry bound to a profile that is no longer listed is switched to Default here.
            // The template is changed at once, before any Save.
            if (nameList.Contains(template.bindingProfileName))
            {
                this.ComboBox_Profile.SelectedItem = template.bindingProfileName;
            }
            else
            {
                this.ComboBox_Profile.SelectedItem = "Default";
                template.bindingProfileName = "Default";
            }
        }

        private void Button_Icon_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "選擇檔案",
                Filter = "所有檔案 (*.*)|*.*",
                Multiselect = false,
                CheckFileExists = true,
                CheckPathExists = true,
                DereferenceLinks = true
            };
            bool? result = dialog.ShowDialog();

            if (result != true)
                return;

            String file = dialog.FileName;
            // The extension is lowercased so that .PNG and .png both match the image list below.
            String ext = Path.GetExtension(file).ToLower();

            String[] extensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff", ".ico" };

            System.Windows.Media.ImageSource imageSource = null;

            // Image files are loaded as bitmaps. Any other file, such as an executable, shows the
            // icon Windows associates with it; the Icon is disposed once the BitmapSource has been
            // built from its handle.
            if (Array.Exists(extensions, x => x == ext))
            {
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bmp.UriSource = new Uri(file, UriKind.Absolute);
                bmp.EndInit();
                bmp.Freeze();
                imageSource = bmp;
            }
            else
            {
                using (Icon exeIcon = Icon.ExtractAssociatedIcon(file))
                {
                    imageSource = Imaging.CreateBitmapSourceFromHIcon(exeIcon.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
            }

            // The preview changes only when an image was produced.
            if (imageSource != null)
            {
                this.Image_AppIcon.Source = imageSource;
            }
        }
        /// <summary>
        /// Returns true when both fields pass. The checks run in this order: name blank, path
        /// blank, name clash, path clash. They stop at the first failure, so at most one error
        /// border is visible, and both borders are hidden first so an error from an earlier Save
        /// does not linger.
        /// </summary>
        private bool ValidateInputs()
        {
            // 預設先全部隱藏錯誤訊息
            this.Border_ErrorWidgetName.Visibility = System.Windows.Visibility.Hidden;
            this.Border_ErrorAppLocation.Visibility = System.Windows.Visibility.Hidden;
            // 先清理變數
            String newWidgetName = (this.widgetName ?? string.Empty).Trim();
            // Values are trimmed for the blank and changed tests, and the old-versus-new
            // comparison ignores case. For example, renaming Game to game counts as unchanged and
            // skips the uniqueness check.
            String previousWidgetName = (oldWidgetName ?? string.Empty).Trim();
            String newAppPath = (this.appPath ?? string.Empty).Trim();
            String previousAppPath = (oldAppPath ?? string.Empty).Trim();

            // 檢查空值
            if (string.IsNullOrWhiteSpace(newWidgetName))
            {
                this.Border_ErrorWidgetName.Visibility = System.Windows.Visibility.Visible;
                return false;
            }

            if (string.IsNullOrWhiteSpace(newAppPath))
            {
                this.Border_ErrorAppLocation.Visibility = System.Windows.Visibility.Visible;
                return false;
            }

            // 比對名稱
            if (!string.Equals(previousWidgetName, newWidgetName, StringComparison.OrdinalIgnoreCase))
            {
                // Example: typing Chat while another entry is already named Chat fails here and
                // marks the name field.
                if (!IsWidgetNameUnique())
                {
                    this.Border_ErrorWidgetName.Visibility = System.Windows.Visibility.Visible;
                    return false;
                }
            }

            // 比對應用程式路徑
            if (!string.Equals(previousAppPath, newAppPath, StringComparison.OrdinalIgnoreCase))
            {
                if (!IsAppUnique())
                {
                    this.Border_ErrorAppLocation.Visibility = System.Windows.Visibility.Visible;
                    return false;
                }
            }

            return true;

        }
        /// <summary>
        /// Scans every entry in the driver's collection, including the one being edited, and
        /// compares the trimmed widgetName ignoring case, as ValidateInputs does. It runs only
        /// after the blank check, so widgetName is not null here.
        /// </summary>
        private bool IsWidgetNameUnique()
        {
            foreach (ElmeZa.UI.Driver.Profiles.AutoSwitchTemplate template in DriverInstance.getInstance().AutoSwitchCollection)
            {
                if (string.Equals(widgetName.Trim(), template.widgetName?.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Same scan as IsWidgetNameUnique, but over appPath; Windows paths ignore case.
        /// </summary>
        private bool IsAppUnique()
        {
            foreach (ElmeZa.UI.Driver.Profiles.AutoSwitchTemplate template in DriverInstance.getInstance().AutoSwitchCollection)
            {
                if (string.Equals(appPath.Trim(), template.appPath?.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
