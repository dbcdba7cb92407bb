/*
 * Backs a contact picker made of a sorted, filtered view over the main contacts collection, a list
 * of picked contacts, and commands to search, confirm or cancel. Each assignment to SearchText
 * refreshes the view, which re-runs the filter on every contact. Confirming refuses 20 or more
 * picks and any picked contact without an associated address, and otherwise sets Command to
 * Select. Cancelling empties the search and the selection and sets Command to Cancel. Command
 * raises PropertyChanged, which makes it the picker's reported outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Windows;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENClient.Helpers;

namespace WinWELNEFENClient.ViewModels
{
    public class ContactsSelectionViewModel : BaseViewModel
    {
        #region Declarations
        private ListCollectionView _contactsView;
        /// <summary>
        /// Lazily created and handed out by reference, so entries added through SelectedContacts
        /// land here; OnSelectContact validates them and OnCancelContacts clears them.
        /// </summary>
        private List<ContactViewModel> _selectedContacts;
        private string _serachText;
        /// <summary>
        /// Outcome of the picker, Select or Cancel, set by the confirm and cancel handlers.
        /// </summary>
        private ContactsSelectionViewModelCommands _command;
        private bool _isBusy;
        private DelegateCommand _searchCommand;
        private DelegateCommand _selectContactCommand;
        private DelegateCommand _cancelContactsCommand;
        #endregion

        #region Constructor

        public ContactsSelectionViewModel()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the contacts view.
        /// </summary>
        /// <value>The contacts view.</value>
        public ListCollectionView ContactsView
        {
            get
            {
                // Built once on first read over
                // WELNEFENMainViewModel.ContactsViewModel.ContactViewModels, so the view follows that
                // collection's changes. Sorting is by first name, with ties broken by last name.
                if (_contactsView == null)
                {
                    // IsBusy is raised and lowered within the same synchronous call, so a bound
                    // indicator sees both changes back to back.
                    IsBusy = true;
                    _contactsView = new CollectionViewSource { Source = WELNEFENMainViewModel.ContactsViewModel.ContactViewModels }.View as ListCollectionView;
                    _contactsView.SortDescriptions.Add(new System.ComponentModel.SortDescription("FirstName", System.ComponentModel.ListSortDirection.Ascending));
                    _contactsView.SortDescriptions.Add(new System.ComponentModel.SortDescription("LastName", System.ComponentModel.ListSortDirection.Ascending));
                    // Setting the filter makes the view evaluate every item against
                    // GetMatchingContactName; with empty SearchText all contacts stay visible.
                    _contactsView.Filter = new Predicate<object>(GetMatchingContactName);
                    IsBusy = false;
                }

                return _contactsView;
            }
            set
            {
                // A view assigned here skips the lazy setup and keeps whatever sort and filter it
                // already has; assigning null makes the next read build a fresh one.
                _contactsView = value;
                this.RaisePropertyChanged(() => this.ContactsView);
            }
        }


        /// <summary>
        /// List of the selected contacts
        /// </summary>
        /// <value>The contacts.</value>
        public List<ContactViewModel> SelectedContacts
        {
            get
            {
                // Because it is created on first read, SelectedContacts is never null when read,
                // even after null was assigned through the setter.
                if (_selectedContacts == null)
                {
                    _selectedContacts = new List<ContactViewModel>();
                }
                return _selectedContacts;
            }
            set
            {
                _selectedContacts = value;
                this.RaisePropertyChanged(() => this.SelectedContacts);
            }
        }
        /// <summary>
        /// Gets or sets the search text.
        /// </summary>
        /// <value>The search text.</value>
        public string SearchText
        {
            get { return _serachText; }
            set
            {
                // The field is set before the refresh because the filter reads SearchText;
                // refreshing first would filter by the old text.
                _serachText = value;
                this.RaisePropertyChanged(() => this.SearchText);
                // Each assignment re-filters the whole collection, so the view updates without the
                // search command being run.
                RefreshContactsView();
            }
        }
        /// <summary>
        /// Gets or sets the state of the model.
        /// </summary>
        /// <value>The state of the model.</value>
        public ContactsSelectionViewModelCommands Command
        {
            get { return _command; }
            set
            {
                _command = value;
                this.RaisePropertyChanged(() => this.Command);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is busy.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is busy; otherwise, <c>false</c>.
        /// </value>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                this.RaisePropertyChanged(() => this.IsBusy);
            }
        }

        public DelegateCommand SearchCommand
        {
            get
            {
                if (_searchCommand == null)
                {
                    // CanExecute always returns true, so this command is never disabled; the same
                    // holds for the select and cancel commands below.
                    _searchCommand = new DelegateCommand(
                        new Action(OnSearchGroups), () => true);
                }
                return _searchCommand;
            }
            set
            {
                _searchCommand = value;
            }
        }
        /// <summary>
        /// Delegate Command for confirming the selected contacts
        /// </summary>
        public DelegateCommand SelectContactCommand
        {
            get
            {
                if (_selectContactCommand == null)
                {
                    _selectContactCommand = new DelegateCommand(
                        new Action(OnSelectContact), () => true);
                }
                return _selectContactCommand;
            }
            set
            {
                _selectContactCommand = value;
            }
        }
        /// <summary>
        /// Delegate Command for cancelling the contact selection
        /// </summary>
        public DelegateCommand CancelContactsCommand
        {
            get
            {
                if (_cancelContactsCommand == null)
                {
                    _cancelContactsCommand = new DelegateCommand(
                        new Action(OnCancelContacts), () => true);
                }
                return _cancelContactsCommand;
            }
            set
            {
                _cancelContactsCommand = value;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Refreshes the contacts view.
        /// </summary>
        private void RefreshContactsView()
        {
            IsBusy = true;
            // Reading ContactsView builds the view if it was never read, so the first SearchText
            // assignment can trigger the whole lazy setup.
            if (ContactsView != null)
                ContactsView.Refresh();
            IsBusy = false;
        }

        private bool GetMatchingContactName(object item)
        {
            try
            {
                if (item == null)
                {
                    return false;
                }

                // This is an exact type match, so an item whose type derives from ContactViewModel
                // is hidden as well as unrelated types.
                if (item.GetType() != typeof(ContactViewModel))
                {
                    return false;
                }

                ContactViewModel contactViewModel = (ContactViewModel)item;

                if (contactViewModel == null)
                {
                    return false;
                }
               
                bool result = false;
                // An empty or whitespace-only search shows every contact before any name is looked
                // at.
                if (string.IsNullOrWhiteSpace(SearchText))
                {
                    return true;
                }

                // The branches never call ToLower on a blank name: a contact with neither name
                // never matches, one with a single name is matched on that name, and one with both
                // matches if either name contains the text. For example, search "an" matches
                // FirstName "Dana" with a null LastName. The search text is not trimmed, so "an "
                // does not match "Dana".
                if (string.IsNullOrWhiteSpace(contactViewModel.Contact.FirstName) && string.IsNullOrWhiteSpace(contactViewModel.Contact.LastName))
                {
                    result = false;
                }
                else if (!string.IsNullOrWhiteSpace(contactViewModel.Contact.FirstName) && string.IsNullOrWhiteSpace(contactViewModel.Contact.LastName))
                {
                    result = contactViewModel.Contact.FirstName.ToLower().Contains(SearchText.ToLower());
                }
                else if (string.IsNullOrWhiteSpace(contactViewModel.Contact.FirstName) && !string.IsNullOrWhiteSpace(contactViewModel.Contact.LastName))
                {
                    result = contactViewModel.Contact.LastName.ToLower().Contains(SearchText.ToLower());
                }
                else
                {
                    result = contactViewModel.Contact.FirstName.ToLower().Contains(SearchText.ToLower()) || contactViewModel.Contact.LastName.ToLower().Contains(SearchText.ToLower());
                }

                return result;
            }
            catch (Exception ex)
            {
                // An exception, such as one from a null Contact, is logged and the item is hidden
                // by the false return below.
                Logger.Log(new LogEntry("IsContactNamePresent : Exception: " + ex.Message + ex.StackTrace));
            }

            return false;
        }

        private void OnSearchGroups()
        {
            try
            {
                // This only re-runs the filter; the text it filters by comes from SearchText.
                RefreshContactsView();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("OnSearchGroups." + ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        /// <summary>
        /// Called when [cancel contacts].
        /// </summary>
        private void OnCancelContacts()
        {
            try
            {
                // Clearing SearchText goes through its setter, so the view is refreshed to show
                // all contacts before Cancel is reported.
                SearchText = "";
                // This clears the same list instance that callers hold instead of replacing it.
                SelectedContacts.Clear();
                Command = ContactsSelectionViewModelCommands.Cancel;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("OnCancelContacts " + ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        /// <summary>
        /// Called when [select contact].
        /// </summary>
        private void OnSelectContact()
        {
            try
            {
                // Counts of 20 or more are refused, so at most 19 contacts pass this check.
                if (SelectedContacts.Count >= 20)
                {
                    MessageBox.Show("Maximum Limit of Recipients exceeded. Only maximum of 20 Recipients can be added to a conversation.", "Message+");
                    return;
                }
                if (SelectedContacts.Count > 0)
                {
                    // invalidContactsList keeps a duplicated selection entry from being listed
                    // twice, so the StringBuilder gets one name line per distinct contact.
                    List<ContactViewModel> invalidContactsList = new List<ContactViewModel>();
                    StringBuilder invalidContacts = new StringBuilder();
                    invalidContacts.AppendLine("The following contact/s are not associated with any phone number or email.");

                    foreach (var contact in SelectedContacts)
                    {
                        // A contact whose AssociatedAddresses is empty is reported as having no
                        // phone number or email.
                        if (contact.AssociatedAddresses.Count == 0)
                        {
                            if (!invalidContactsList.Contains(contact))
                            {
                                invalidContactsList.Add(contact);
                                invalidContacts.AppendLine(contact.FirstName + " " + contact.LastName);
                            }
                        }
                    }
                    // The closing line is always appended, but the text is shown only when some
                    // contact was invalid.
                    invalidContacts.AppendLine("Kindly de-select the above contact/s to proceed.");
                    if (invalidContactsList.Count > 0)
                    {
                        MessageBox.Show(invalidContacts.ToString(), "Message+");
                    }
                    else
                    {
                        // Search is reset only on a successful select; after any refusal the
                        // selection stays as it was so the user can adjust it.
                        SearchText = "";
                        Command = ContactsSelectionViewModelCommands.Select;
                    }
                }
                else
                {
                    MessageBox.Show("Please select at least one contact", "Message+");
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, and Command stays unchanged, so the picker reports no
                // outcome.
                Logger.Log(new LogEntry("OnSelectContact " + ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }               
        #endregion
    }
}
