/*
 * Shows every auto-switch entry held by the driver as an item control and opens the editor for new
 * entries. The panel is rebuilt from the driver's collection on load, after the add dialog closes,
 * and whenever an item raises its RefreshPanel event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using System.IO.Pipes;
using ElmeZa.UI.Driver.Profiles;
using System.Security.Authentication;
using ElmeZa.UI.ControlWindow;
using ElmeZa.UI.UserControls;

namespace ElmeZa.UI.ControlWindow.Content.AutoSwitch
{
    /// <summary>
    /// AutoSwitchControl.xaml 的互動邏輯
    /// </summary>
    public partial class AutoSwitchControl : UserControl
    {
        public AutoSwitchControl()
        {
            InitializeComponent();
            this.Name = "AutoSwitchControl";
        }
        private void AutoSwitchControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Helpers.LogHelper.Trace("", "AutoSwitchControl_Loaded");
            RefreshPanel();
        }

        private void Button_AddAutoSwitch_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Window win = System.Windows.Window.GetWindow(this);
            // A blank template with isNewConfig set to true makes the editor add the entry on
            // Save.
            ElmeZa.UI.ControlWindow.SubWindow subWin = new ElmeZa.UI.ControlWindow.SubWindow(new ElmeZa.UI.ControlWindow.Content.AutoSwitch.AutoSwitchSettingControl(new Driver.Profiles.AutoSwitchTemplate(), true), false);
            // Centres the dialog over the main window. For example, a 1200-wide main window at
            // Left 100 and a 600-wide dialog give Left 100 + 300 = 400.
            double left = (System.Windows.Application.Current.MainWindow.Width - subWin.Width) / 2;
            double top = (System.Windows.Application.Current.MainWindow.Height - subWin.Height) / 2;
            subWin.Left = System.Windows.Application.Current.MainWindow.Left + left;
            subWin.Top = System.Windows.Application.Current.MainWindow.Top + top;
            subWin.Owner = win;
            // ShowDialog blocks until the editor closes, so the refresh below sees anything it
            // saved.
            subWin.ShowDialog();
            subWin = null;//關閉視窗後要清除，不然陷入卡死狀態。
            win.Activate();
            win.Focus();
            RefreshPanel();
        }

        private void RefreshPanel()
        {
            // Old items are dropped and one item per template is added. Each is wired to
            // RefreshEvent so it can ask for this rebuild.
            this.Panel_Apps.Children.Clear();
            foreach (AutoSwitchTemplate template in DriverInstance.getInstance().AutoSwitchCollection)
            {
                var widget = new UserControls.AutoSwitchItemControl(template);
                widget.RefreshPanel += RefreshEvent;
                this.Panel_Apps.Children.Add(widget);
            }
        }

        //==============================================================================
        /*
         * 如果用這個事件，會因為事件冒泡影響的內容
         * 所以直接改用執行所寫的 RefreshEvent
         */
        private void RefreshEvent(object sender, EventArgs e)
        {
            RefreshPanel();
        }
    }
}
