using WinWELNEFENClient.ViewModels;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// The contacts window the main menu opens (WELNEFENMainViewModel.OnShowContacts): the contacts
    /// and groups window over a view-model of its own.
    /// </summary>
    public class ContactsWindow : ContactGroupsWindow
    {
        public ContactsWindow() : base(new ContactGroupsWindowViewModel())
        {
        }
    }
}
