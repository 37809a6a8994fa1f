/*
 * A separate borderless 40-pixel title bar owned by another window. Dragging it moves that window
 * along with it, keeping the window 2 pixels up and to the left of the bar. Closing through its
 * button or Escape closes both windows.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ElmeZa.UI.ControlWindow
{
    /// <summary>
    /// SubWindowTitleCover.xaml 的互動邏輯
    /// </summary>
    public partial class SubWindowTitleCover : Window
    {
        private Window parentWindow;

        public SubWindowTitleCover(Window parentWindow)
        {
            InitializeComponent();
            this.parentWindow = parentWindow;
            this.Owner        = parentWindow;
            // FindResource throws if the key is not defined, unlike the TryFindResource fallback
            // that SubWindow uses.
            Label_Title.Content = this.FindResource($"Label_WindowTitle_EffectControl");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing here means position changes made before load do not move the parent. For
            // example, dragging the bar to Left 102, Top 52 puts the parent at Left 100, Top 50,
            // which matches the +2 offsets EffectControl uses when it creates the bar.
            this.LocationChanged += Window_LocationChanged;
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            parentWindow.Close();
            Application.Current.MainWindow.Focus();
            this.Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
                parentWindow.Close();
            }
        }

        private void Grid_Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            if (parentWindow != null)
            {  
                parentWindow.Left = this.Left - 2;
                parentWindow.Top  = this.Top - 2;
            }
        }
    }
}
