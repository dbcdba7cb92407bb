using System.Windows;
using System.Windows.Input;

namespace WinWELNEFENClient.Views.ThemeEditor
{
    /// <summary>
    /// The background customization window (menu "Background", WELNEFENMainViewModel); like the
    /// bubble and font windows it only moves, minimizes and closes.
    /// </summary>
    public partial class ThemeBackgroundView : Window
    {
        public ThemeBackgroundView()
        {
            InitializeComponent();
        }

        public void OnMinimizeClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        public void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press drags the borderless window, as the main window's does.
            if (e.LeftButton == MouseButtonState.Pressed && this.WindowState == WindowState.Normal)
            {
                DragMove();
                e.Handled = true;
            }
        }
    }
}
