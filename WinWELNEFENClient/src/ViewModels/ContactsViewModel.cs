using System.Collections.ObjectModel;
using System.Linq;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Models;

namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// The stored contacts, one ContactViewModel each, shared by the contacts window, compose and
    /// the web address book sync (WELNEFENMainViewModel.ContactsViewModel).
    /// </summary>
    public class ContactsViewModel : BaseViewModel
    {
        ObservableCollection<ContactViewModel> _contactViewModels = new ObservableCollection<ContactViewModel>();
        public ObservableCollection<ContactViewModel> ContactViewModels
        {
            get { return _contactViewModels; }
        }

        bool _isBusy;
        /// <summary>
        /// Set while the web address book is fetched and saved.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        /// <summary>
        /// Brings the list in step with the database, keeping the view models already shown. A
        /// contact is stored with at least one address, so the contacts are found through them.
        /// </summary>
        public void ReloadContacts()
        {
            var contacts = QueryManager.GetAllAddress().Where(a => a.ContactID > 0).Select(a => a.ContactID).Distinct()
                .Select(QueryManager.GetContactById).Where(c => c != null).ToList();
            foreach (ContactViewModel gone in ContactViewModels.Where(cvm => !contacts.Any(c => c.Id == cvm.Contact.Id)).ToList())
                ContactViewModels.Remove(gone);
            foreach (Contact contact in contacts.Where(c => !ContactViewModels.Any(cvm => cvm.Contact.Id == c.Id)))
                ContactViewModels.Add(new ContactViewModel(contact));
        }

        /// <summary>
        /// True when another contact has the first and last name being given to this one.
        /// </summary>
        public bool IsContactNamePresent(ContactViewModel contactVM)
        {
            return ContactViewModels.Any(cvm => cvm.Contact.Id != contactVM.Contact.Id && IsNamed(cvm.Contact, contactVM.FirstName, contactVM.LastName));
        }

        /// <summary>
        /// The contact with this web address book id, or null.
        /// </summary>
        public ContactViewModel GetContactVM(string webContactId)
        {
            return string.IsNullOrEmpty(webContactId) ? null : ContactViewModels.FirstOrDefault(cvm => cvm.Contact.WebContactId == webContactId);
        }

        /// <summary>
        /// The contact with this first and last name, or null.
        /// </summary>
        public ContactViewModel GetContactVM(string firstName, string lastName)
        {
            return ContactViewModels.FirstOrDefault(cvm => IsNamed(cvm.Contact, firstName, lastName));
        }

        static bool IsNamed(Contact contact, string firstName, string lastName)
        {
            return (contact.FirstName ?? "").Trim() == (firstName ?? "").Trim() && (contact.LastName ?? "").Trim() == (lastName ?? "").Trim();
        }
    }
}
