using System.Windows.Controls;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// The contacts and groups list of ContactGroupsWindow, over a ContactGroupsViewModel.
    /// </summary>
    public partial class ContactsView : UserControl
    {
        public ContactsView()
        {
            InitializeComponent();
        }
    }
}
