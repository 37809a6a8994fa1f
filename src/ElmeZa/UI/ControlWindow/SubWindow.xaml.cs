/*
 * Hosts one effect or settings user control under a 40-pixel custom title bar, sizing itself to
 * that control plus the title row. When callback registration is on, it hands its two UpdateUI
 * overloads to the main window on load and withdraws them on closing. Each UpdateUI queues its
 * work on this window's dispatcher, so it may be called from any thread. The title text is a
 * localized resource looked up from the hosted control's Name.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ElmeZa.UI.ControlWindow.Content;
using WindowConstantDefinition;

namespace ElmeZa.UI.ControlWindow
{
    /// <summary>
    /// SubWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SubWindow : Window
    {
        /// <summary>
        /// Copied from the hosted control's Name and used to build the title resource key.
        /// </summary>
        private String _controlName = String.Empty;     
        private Boolean isRegisterCallback;

        /// <summary>
        /// RefreshLang runs before _controlName is set, but it only queues its lookup with
        /// BeginInvoke. When the window is built on the UI thread, the queued action therefore
        /// reads the name after this constructor has assigned it. Height adds 40 for the title row
        /// in the XAML. Owner must be a MainWindow, because the load and close handlers cast it.
        /// </summary>
        public SubWindow(UserControl userControl, Boolean isRegisterCallback = true)
        {
            InitializeComponent();
            Owner       = Application.Current.MainWindow;
            DataContext = this;
            RefreshLang();
            
            _controlName   = userControl.Name;
            Width          = userControl.Width;
            Height         = userControl.Height + 40;
            Grid_Content.Children.Add(userControl);
            this.isRegisterCallback = isRegisterCallback;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (isRegisterCallback)
            {
                MainWindow MW = (MainWindow)Owner;
                // Each InvokeAsync call runs after this handler returns. Overload resolution binds
                // whichever UpdateUI overload matches each delegate type.
                Dispatcher.InvokeAsync(() => MW.RegisterEventRefresh(new MainWindow.FuncPtrRefresh(UpdateUI)));
                Dispatcher.InvokeAsync(() => MW.RegisterEventRefreshEffect(new MainWindow.FuncPtrRefreshEffect(UpdateUI)));
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (isRegisterCallback)
            {
                MainWindow MW = (MainWindow)Owner;
                Dispatcher.InvokeAsync(() => MW.UnregisterEventRefresh());
                Dispatcher.InvokeAsync(() => MW.UnregisterEventRefreshEffect());
            }
        }

        /// <summary>
        /// Runs on the UI thread and calls UpdateUI on each direct child of Grid_Content that
        /// implements IUsrCtrlProperty; deeper descendants are not visited.
        /// </summary>
        public void UpdateUI()
        {
            System.Console.WriteLine("SubWindow UpdateUI()");
            Dispatcher.BeginInvoke(new Action(() => {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(Grid_Content); i++)
                if (VisualTreeHelper.GetChild(Grid_Content, i) is IUsrCtrlProperty)
                    ((IUsrCtrlProperty)VisualTreeHelper.GetChild(Grid_Content, i)).UpdateUI();
            }));
        }

        /// <summary>
        /// Forwards only to children that are EffectControl instances; any other hosted control
        /// ignores per-property updates.
        /// </summary>
        public void UpdateUI(string prop)
        {
            System.Console.WriteLine("SubWindow UpdateUI(string prop)");
            Dispatcher.BeginInvoke(new Action(() => {
                int n = VisualTreeHelper.GetChildrenCount(Grid_Content);
                for (int i = 0; i < n; i++)
                {
                    EffectControl _EffectControl = VisualTreeHelper.GetChild(Grid_Content, i) as EffectControl;
                    if (_EffectControl != null)
                    {
                        _EffectControl.UpdateUI(prop);
                    }
                }
            }));
        }

        public void RefreshLang()
        {
            Dispatcher.BeginInvoke(new Action(() => {
                // Falls back to the raw name when the resource is missing or is not a string. For
                // example, a control named EffectControl uses the key
                // Label_WindowTitle_EffectControl.
                WindowTitle.Content = (TryFindResource($"Label_WindowTitle_{_controlName}") as String) ?? _controlName;
            }));
        }

        public Boolean IsNeedToClosed()
        {
            foreach (Object child in Grid_Content.Children)
            {
                // Compares exact runtime types, so a subclass of these three types does not count.
                if (child.GetType() == typeof(EffectControl) ||
                    child.GetType() == typeof(JackSetting) ||
                    child.GetType() == typeof(LEDControl))
                {
                    return true;
                }
            }
            return false;
        }

        private void Grid_Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                CloseWindow();
            }
        }

        private void CloseWindow()
        {
            Close();
            Owner.Focus();
        }
    }
}
