using WinWELNEFENDataLibrary.Models;

namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// What ContactDetailsView shows of one contact: its name, picture and addresses.
    /// </summary>
    public class ContactDetailsViewModel : ContactViewModel
    {
        public ContactDetailsViewModel(Contact contact) : base(contact)
        {
        }
    }
}
