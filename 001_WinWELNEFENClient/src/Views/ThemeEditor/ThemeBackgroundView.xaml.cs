using System.Windows;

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
    }
}
