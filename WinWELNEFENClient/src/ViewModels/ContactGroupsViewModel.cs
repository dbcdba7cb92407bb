/*
 * Builds the contacts-and-groups list shown to the user and turns toolbar actions into a single
 * Command value for other code to act on. LoadContactGroups reloads the shared contacts, sorts
 * them and the cached groups by name, and merges both into ContactGroups, a list of mixed item
 * types. ContactGroupsView wraps that list, and OnSearchGroups filters it through the view without
 * changing the list. Selection arrives as an untyped object and is routed by its runtime type to
 * SelectedGroup or SelectedContact. Each command handler only sets Command, and the
 * PropertyChanged event that follows is how the action leaves this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using WinWELNEFENClient.Helpers;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENCommon.Utilities;
using System.Windows;
using System.ComponentModel;
using System.Windows.Data;

namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// Binding surface for the contacts-and-groups screen. It reads contacts from
    /// WELNEFENMainViewModel.ContactsViewModel and reads groups from QueryManager through
    /// GetAllContactGroups.
    /// </summary>
    public class ContactGroupsViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds both ContactViewModel and ContactGroupViewModel items in one list, so any code
        /// that reads it must check each item's type.
        /// </summary>
        private ObservableCollection<Object> _contactGroups = null;
        private ObservableCollection<ContactViewModel> _contactViewModels = null;
        private ObservableCollection<ContactGroupViewModel> _contactGroupViewModels = null;
        /// <summary>
        /// Default collection view over ContactGroups, created on first use. Search filters are
        /// applied to this view.
        /// </summary>
        private ICollectionView _contactGroupsView = null;
        /// <summary>
        /// The selected item in the mixed list. Its setter also updates the typed SelectedGroup or
        /// SelectedContact.
        /// </summary>
        private Object _selectedContactGroup = null;
        private ContactGroupViewModel _selectedGroup = null;
        private ContactViewModel _selectedContact = null;
        private string _searchText = string.Empty;
        private Visibility _contactGroupsVisibility;
        /// <summary>
        /// The most recent action requested by a command handler. Other code learns of it through
        /// PropertyChanged.
        /// </summary>
        private ContactGroupsViewModelCommands _command;

        private DelegateCommand _closeSearchCommand;
        private DelegateCommand _searchCommand;
        private DelegateCommand _newContactCommand;
        private DelegateCommand _newGroupCommand;
        private DelegateCommand _composeMessageCommand;
        private DelegateCommand _deleteContactGroupCommand;
        private DelegateCommand _editContactCommand;

        public ContactGroupsViewModel()
        {

        }

        /// <summary>
        ///     Holds the collection of Contacts and Contacts groups
        /// </summary>
        public ObservableCollection<Object> ContactGroups
        {
            get
            {
                if (_contactGroups == null)
                {
                    // The field is assigned before LoadContactGroups runs. When that method reads
                    // ContactGroups again, it sees a non-null field and does not start a second
                    // load.
                    _contactGroups = new ObservableCollection<Object>();
                    LoadContactGroups();
                }

                return _contactGroups;
            }
            set
            {
                _contactGroups = value;
                RaisePropertyChanged(() => ContactGroups);
            }
        }

        /// <summary>
        ///     Used to load the contact groups and contacts
        ///     1.Clears the collection
        ///     2.Fetches the contacts from local db
        ///     3.Fetches the groups from local db
        ///     4.Based on Alphabetiacl ascending -add the contact groups and contacts to collection
        /// </summary>
        public void LoadContactGroups()
        {
            // The getter never returns null, because it creates the list when the field is empty.
            // In practice this step always clears the existing items.
            if (ContactGroups != null)
            {
                ContactGroups.Clear();
            }

            // The reload runs before ContactViewModels is read, so the merge below uses the
            // refreshed contacts. Groups come from ContactGroupViewModels, which queries the
            // database only on its first access, so later calls reuse the same group objects.
            WELNEFENMainViewModel.ContactsViewModel.ReloadContacts();

            List<ContactGroupViewModel> contactGroups = ContactGroupViewModels.OrderBy(Group => Group.ContactGroup.Name).ToList();
            List<ContactViewModel> contactsList = ContactViewModels.OrderBy(contact => contact.Contact.FirstName).ToList();
            // This is the total of the two list lengths, so every element of both lists is
            // visited exactly once.
            int count = contactsList.Count + contactGroups.Count;
            int c = 0, g = 0;
            for (int i = 0; i < count; i++)
            {
                // Contacts and groups are merged in order. At each step the smaller of the next
                // contact and the next group goes in. For example, contacts [Ann, Zoe] and groups
                // [Bob] give Ann, Bob, Zoe. Once one list runs out, the rest of the other is
                // appended in its own order.
                if (c < contactsList.Count && g < contactGroups.Count)
                {
                    // The comparison is culture-sensitive, like the OrderBy sorts above. On a tie,
                    // such as a contact named Team and a group named Team, the result is not below
                    // zero, so the group goes in first.
                    if (contactsList[c].Contact.FirstName.CompareTo(contactGroups[g].ContactGroup.Name) < 0)
                    {
                        _contactGroups.Add(contactsList[c++]);
                    }
                    else
                    {
                        _contactGroups.Add(contactGroups[g++]);
                    }
                }
                else
                {
                    if (c < contactsList.Count)
                    {
                        _contactGroups.Add(contactsList[c++]);
                    }
                    else
                    {
                        _contactGroups.Add(contactGroups[g++]);
                    }
                }
            }
            // Check for Collection elements.To Hide the scrollviewer blank area
            if (ContactGroups.Count > 0)
            {
                ContactGroupsVisibility = Visibility.Visible;
            }
            else
            {
                ContactGroupsVisibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        ///     Holds the collection of Contact view models
        /// </summary>
        public ObservableCollection<ContactViewModel> ContactViewModels
        {
            get
            {
                if (_contactViewModels == null)
                {
                    // Stores the collection owned by the main contacts view model, so changes made
                    // there appear here. The setter can replace it with a different collection.
                    _contactViewModels = WELNEFENMainViewModel.ContactsViewModel.ContactViewModels;

                }

                return _contactViewModels;
            }
            set
            {
                _contactViewModels = value;
                RaisePropertyChanged(() => ContactViewModels);
            }
        }

        /// <summary>
        ///     Holds the collection of Contact Groups view models
        /// </summary>
        public ObservableCollection<ContactGroupViewModel> ContactGroupViewModels
        {
            get
            {
                if (_contactGroupViewModels == null)
                {
                    _contactGroupViewModels = GetAllContactGroups();
                }

                return _contactGroupViewModels;
            }
            set
            {
                _contactGroupViewModels = value;
                RaisePropertyChanged(() => ContactGroupViewModels);
            }
        }

        public ICollectionView ContactGroupsView
        {
            get
            {
                if (_contactGroupsView == null)
                {
                    // The view is created once from the collection ContactGroups returns at that
                    // moment. Reading ContactGroups here may trigger the first load.
                    _contactGroupsView = CollectionViewSource.GetDefaultView(ContactGroups);
                }

                return _contactGroupsView;
            }
        }

        public Object SelectedContactGroup
        {
            get
            {
                // When nothing is selected yet, the first merged item is returned and cached. This
                // default goes through the field directly, so SelectedGroup and SelectedContact
                // are not updated.
                if (_selectedContactGroup == null && ContactGroups.Count > 0)
                {
                    _selectedContactGroup = ContactGroups[0];
                }

                return _selectedContactGroup;
            }
            set
            {
                _selectedContactGroup = value;
                Type type = value.GetType();
                // Types are compared exactly. Only an object whose runtime type is
                // ContactGroupViewModel goes to SelectedGroup; any other value is cast to
                // ContactViewModel. The other typed property keeps its earlier value.
                if (typeof(ContactGroupViewModel) == type)
                {
                    SelectedGroup = (ContactGroupViewModel)value;
                }
                else
                {
                    SelectedContact = (ContactViewModel)value;
                }

                RaisePropertyChanged(() => SelectedContactGroup);
            }
        }

        public ContactGroupViewModel SelectedGroup
        {
            get
            {
                return _selectedGroup;
            }
            set
            {
                _selectedGroup = value;
                RaisePropertyChanged(() => SelectedGroup);
            }
        }

        public ContactViewModel SelectedContact
        {
            get
            {
                return _selectedContact;
            }
            set
            {
                _selectedContact = value;
                RaisePropertyChanged(() => SelectedContact);
            }
        }

        /// <summary>
        ///     Get or sets the search text
        /// </summary>
        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                // Change notification is raised only when the text actually changes. Setting the
                // text does not filter anything; the filter runs only when SearchCommand or
                // CloseSearchCommand executes.
                if (_searchText != value)
                {
                    _searchText = value;
                    RaisePropertyChanged(() => SearchText);
                }
            }
        }

        public Visibility ContactGroupsVisibility
        {
            get
            {
                return _contactGroupsVisibility;
            }
            set
            {
                // No equality check is made, so assigning the same value still raises
                // PropertyChanged.
                _contactGroupsVisibility = value;
                RaisePropertyChanged(() => ContactGroupsVisibility);
            }
        }


        public ContactGroupsViewModelCommands Command
        {
            get
            {
                return _command;
            }
            set
            {
                // There is no equality check here, so the same action requested twice in a row
                // still notifies listeners each time.
                _command = value;
                RaisePropertyChanged(() => Command);
            }
        }

        public DelegateCommand CloseSearchCommand
        {
            get
            {
                if (_closeSearchCommand == null)
                {
                    // Every command in this class is created lazily on first read, and each
                    // can-execute callback always returns true, so the buttons are never disabled.
                    _closeSearchCommand = new DelegateCommand(OnCancelSearchGroups,
                        () =>
                        {
                            return true;
                        });
                }

                return _closeSearchCommand;
            }
            set
            {
                _closeSearchCommand = value;
                RaisePropertyChanged(() => CloseSearchCommand);
            }
        }

        public DelegateCommand SearchCommand
        {
            get
            {
                if (_searchCommand == null)
                {
                    _searchCommand = new DelegateCommand(OnSearchGroups,
                        () =>
                        {
                            return true;
                        });
                }

                return _searchCommand;
            }
            set
            {
                _searchCommand = value;
                RaisePropertyChanged(() => SearchCommand);
            }
        }

        public DelegateCommand NewContactCommand
        {
            get
            {
                if (_newContactCommand == null)
                {
                    _newContactCommand = new DelegateCommand(OnNewContact,
                        () =>
                        {
                            return true;
                        });
                }

                return _newContactCommand;
            }
            set
            {
                _newContactCommand = value;
                RaisePropertyChanged(() => NewContactCommand);
            }
        }

        public DelegateCommand NewGroupCommand
        {
            get
            {
                if (_newGroupCommand == null)
                {
                    _newGroupCommand = new DelegateCommand(OnNewGroup,
                        () =>
                        {
                            return true;
                        });
                }

                return _newGroupCommand;
            }
            set
            {
                _newGroupCommand = value;
                RaisePropertyChanged(() => NewGroupCommand);
            }
        }

        public DelegateCommand ComposeMessageCommand
        {
            get
            {
                if (_composeMessageCommand == null)
                {
                    _composeMessageCommand = new DelegateCommand(OnComposeMessage,
                        () =>
                        {
                            return true;
                        });
                }

                return _composeMessageCommand;
            }
            set
            {
                _composeMessageCommand = value;
                RaisePropertyChanged(() => ComposeMessageCommand);
            }
        }

        public DelegateCommand DeleteContactGroupCommand
        {
            get
            {
                if (_deleteContactGroupCommand == null)
                {
                    _deleteContactGroupCommand = new DelegateCommand(OnDeleteContactGroup,
                        () =>
                        {
                            return true;
                        });
                }

                return _deleteContactGroupCommand;
            }
            set
            {
                _deleteContactGroupCommand = value;
                RaisePropertyChanged(() => DeleteContactGroupCommand);
            }
        }

        public DelegateCommand EditContactCommand
        {
            get
            {
                if (_editContactCommand == null)
                {
                    _editContactCommand = new DelegateCommand(OnEditContact,
                        () =>
                        {
                            return true;
                        });
                }

                return _editContactCommand;
            }
            set
            {
                _editContactCommand = value;
                RaisePropertyChanged(() => EditContactCommand);
            }
        }

        /// <summary>
        ///     Used to search contacts based on names and phone numbers and contact groups -based on name.
        ///     Filters the contact and contact groups 
        ///     1. For contacts filters based on First name and phone numbers.
        ///     2. For contact groups filters Group name
        /// </summary>
        private void OnSearchGroups()
        {
            // The address list is read once per search and captured by the filter. Later refreshes
            // of the view test against this snapshot. This query runs before the try block, so an
            // error here is not caught by the logging below.
            List<Address> lstAddress = QueryManager.GetAllAddress();
            try
            {
                if (ContactGroupsView != null)
                {
                    // Assigning Filter causes the WPF view to re-evaluate every item. The filter
                    // reads _searchText each time it runs, not a copy of it. With empty text every
                    // Contains and StartsWith test is true, so all items pass.
                    ContactGroupsView.Filter = contactgrp =>
                    {
                        //filtering contact gorups
                        if (contactgrp.GetType() == typeof(ContactGroupViewModel))
                        {
                            ContactGroupViewModel grp = contactgrp as ContactGroupViewModel;

                            foreach (var grpmember in grp.GroupMembers)
                            {
                                // A group matches if any member's address contains the text
                                // anywhere. For example, the search 55 matches a member address
                                // 1559 because 55 appears inside it.
                                if (grpmember.Address.Content.ToLower().Contains(_searchText.ToLower()))
                                {
                                    return true;
                                }
                            }

                            return grp.ContactGroup.Name.ToLower().Contains(_searchText.ToLower());
                        }

                       // Filtering contacts
                        ContactViewModel contactViewModel = contactgrp as ContactViewModel;
                        // Retreieve the addresses which matches search text at starting of the content

                        var currentContactAddress = lstAddress.Where(addr => addr.ContactID == contactViewModel.Contact.Id
                            && addr.Content.ToLower().StartsWith(_searchText.ToLower())).FirstOrDefault();

                        if (currentContactAddress != null)
                        {
                            return true;
                        }
                        return contactViewModel.Contact.ToString().ToLower().Contains(_searchText.ToLower());

                    };
                    // Set the visibility based on view contents
                    if (ContactGroupsView.IsEmpty)
                    {
                        ContactGroupsVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ContactGroupsVisibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }

        }
        /// <summary>
        ///     Used to cancel the search and reset the collection
        /// </summary>
        private void OnCancelSearchGroups()
        {
            try
            {
                // Clearing the text and filtering again lets every item pass, which restores the
                // full list without reloading it.
                SearchText = "";
                OnSearchGroups();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }

        }

        private void OnNewGroup()
        {
            try
            {
                // Only the requested action is recorded here. Any dialog or data change is left to
                // whoever listens for the Command change.
                Command = ContactGroupsViewModelCommands.NewGroup;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void OnNewContact()
        {
            try
            {
                Command = ContactGroupsViewModelCommands.NewContact;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void OnComposeMessage()
        {
            try
            {
                Command = ContactGroupsViewModelCommands.ComposeMessage;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void OnDeleteContactGroup()
        {

            // The SelectedContactGroup getter is used, so with nothing chosen the first list item
            // is the target. Unlike the other handlers, this one has no try block, so an exception
            // here goes to the caller.
            Type type = SelectedContactGroup.GetType();

            // Uses the same exact-type rule as the SelectedContactGroup setter. Any item that is
            // not exactly a ContactGroupViewModel is treated as a contact.
            if (typeof(ContactGroupViewModel) == type)
            {
                Command = ContactGroupsViewModelCommands.DeleteGroup;
            }
            else
            {

                Command = ContactGroupsViewModelCommands.DeleteContact;
            }

        }

        private void OnEditContact()
        {
            try
            {
                // Only EditContact is recorded. The contact to edit is left for listeners to read
                // from the selection properties.
                Command = ContactGroupsViewModelCommands.EditContact;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }

        }

        /// <summary>  
        ///     Retrieves All Contact groups.
        /// </summary>
        /// <returns>ObservableCollection of contact group view models</returns>
        private ObservableCollection<ContactGroupViewModel> GetAllContactGroups()
        {

            ObservableCollection<ContactGroupViewModel> lstContactGroups = new ObservableCollection<ContactGroupViewModel>();
            // The database query runs outside the try block. Only errors raised while wrapping the
            // groups are logged.
            List<ContactGroup> dbContactGroups = QueryManager.GetAllContactGroups();

            try
            {
                foreach (ContactGroup contactGroup in dbContactGroups)
                {
                    // Each database group is wrapped in its own view model, in the order the query
                    // returns. LoadContactGroups sorts these wrappers by name later.
                    ContactGroupViewModel contactGroupViewModel = new ContactGroupViewModel(contactGroup);
                    lstContactGroups.Add(contactGroupViewModel);

                }
            }

            catch (Exception ex)
            {
                // After a logged failure, the method returns the groups wrapped before the error.
                // The result is never null.
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }

            return lstContactGroups;
        }
    }
}
