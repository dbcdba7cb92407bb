using System.Windows;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// First-run start window (App.Current_Startup with no login token): it opens the PIN steps,
    /// GeneratePinView first, and closes; each step then opens the next one itself.
    /// </summary>
    public partial class ProvisionsView : Window
    {
        public ProvisionsView()
        {
            InitializeComponent();
        }

        private void ProvisionsView_Loaded(object sender, RoutedEventArgs e)
        {
            new GeneratePinView().Show();
            Close();
        }
    }
}
