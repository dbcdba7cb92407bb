/*
 * Coordinates a contacts-and-groups window by listening to two child view models and turning their
 * Command changes into a window-level Command that a listener switches views on. The groups list's
 * commands either become navigation commands or trigger deletion of the selected contact or group,
 * with the user confirming first. Deleting a contact updates the stored record, the web address
 * book, both contact lists and the addresses that referred to it. The group-creation panel's
 * commands are mapped to returning to the groups view, composing or adding a member.
 */
using System;
using System.Linq;
using System.Windows;
using WinWELNEFENCommon.Enums;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENDataLibrary.DataLayer;
using System.Collections.Generic;
using System.ComponentModel;


namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// Acts as the parent of the groups list and the group-creation panel, exposing a single
    /// Command that reports what the window should do next.
    /// </summary>
    public class ContactGroupsWindowViewModel : BaseViewModel
    {
        /// <summary>
        /// Both child view models are created on first read of their properties, which also
        /// attaches this class's change handlers to them.
        /// </summary>
        ContactGroupsViewModel _contactGroupsViewModel = null;
        GroupCreationViewModel _groupCreationViewModel = null;

        public ContactGroupsWindowViewModel()
        {
        }

        public ContactGroupsViewModel ContactGroupsViewModel      
        {
            get
            {
                if (_contactGroupsViewModel == null)
                {
                    _contactGroupsViewModel = new ContactGroupsViewModel();
                    _contactGroupsViewModel.PropertyChanged += new PropertyChangedEventHandler(_contactGroupsViewModel_PropertyChanged);
                }
                return _contactGroupsViewModel;
            }
            // Assigning a view model attaches the handler to the new instance and raises a change
            // notification, so a replaced child keeps forwarding its commands.
            set
            {
                _contactGroupsViewModel = value;
                _contactGroupsViewModel.PropertyChanged += new PropertyChangedEventHandler(_contactGroupsViewModel_PropertyChanged);
                RaisePropertyChanged(() => ContactGroupsViewModel);
            }
        }

        public GroupCreationViewModel GroupCreationViewModel
        {
            get
            {
                if (_groupCreationViewModel == null)
                {
                    _groupCreationViewModel = new GroupCreationViewModel();
                    _groupCreationViewModel.PropertyChanged += new PropertyChangedEventHandler(_groupCreationViewModel_PropertyChanged);
                }
                return _groupCreationViewModel;
            }
            set
            {
                _groupCreationViewModel = value;
                _groupCreationViewModel.PropertyChanged += new PropertyChangedEventHandler(_groupCreationViewModel_PropertyChanged);
                RaisePropertyChanged(() => GroupCreationViewModel);
            }
        }

        /// <summary>
        /// This is the only output of the class. Each set raises a notification even if the value
        /// is unchanged, so issuing the same command twice still reaches listeners.
        /// </summary>
        ContactGroupsWindowViewModelCommands _command;
        public ContactGroupsWindowViewModelCommands Command
        {
            get { return _command; }
            set 
            { 
                _command = value;
                RaisePropertyChanged(() => Command);
            }
        }

        void _contactGroupsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change named "Command" is acted on. Empty or null property names and all
            // other properties are ignored.
            if (!string.IsNullOrEmpty(e.PropertyName))
            {
                switch (e.PropertyName)
                {
                    case "Command":
                        if (this.ContactGroupsViewModel.Command == ContactGroupsViewModelCommands.ComposeMessage)
                        {                            
                            this.Command = ContactGroupsWindowViewModelCommands.ComposeView;
                        }
                        else if (this.ContactGroupsViewModel.Command == ContactGroupsViewModelCommands.AddNewGroup)
                        {
                            this.Command = ContactGroupsWindowViewModelCommands.ShowNewGroupCreationView;
                        }
                        else if (this.ContactGroupsViewModel.Command == ContactGroupsViewModelCommands.DeleteContact)
                        {
                            // Deletion is handled here rather than passed up, so no window Command
                            // is raised for either delete case.
                            DeleteContact();
                        }
                        else if (this.ContactGroupsViewModel.Command == ContactGroupsViewModelCommands.DeleteGroup)
                        {
                            DeleteContactGroup();
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        private void DeleteContact()
        {
            try
            {
                ContactViewModel selectedContact = null;
                if (this.ContactGroupsViewModel.SelectedContactGroup != null)
                {
                    // The selection can hold either a contact or a group. When a group is
                    // selected, the cast yields null and the method returns without prompting.
                    selectedContact = this.ContactGroupsViewModel.SelectedContactGroup as ContactViewModel;
                }
                if (selectedContact == null || selectedContact.Contact == null)
                {
                    return;
                }
                // Any answer other than Yes leaves everything unchanged.
                MessageBoxResult result = MessageBox.Show("Do you want to delete contact " + selectedContact.Contact.FirstName + " ?", "Message+", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    // The stored contact is deleted first. The web address book and the in-memory
                    // lists are only changed when this returns true, so a failed delete leaves the
                    // UI showing the contact.
                    bool blnContactDeleted = selectedContact.Contact.Delete();
                    if (blnContactDeleted)
                    {
                        selectedContact.DeleteFromWebAddressBook();
                        this.ContactGroupsViewModel.ContactViewModels.Remove(selectedContact);
                        // The contact is also removed from the main view model's contact list, so
                        // both views stop showing it.
                        WELNEFENMainViewModel.ContactsViewModel.ContactViewModels.Remove(selectedContact);
                        // Reloading after the removals means the rebuilt list no longer includes
                        // the deleted contact.
                        this.ContactGroupsViewModel.LoadContactGroups();

                        // The query is lazy and runs during the foreach. It matches addresses by
                        // the deleted contact's Id, so an address with ContactID 7 is picked up
                        // when contact 7 is deleted. Any item that is not an AddressViewModel
                        // throws during the Cast, and the catch below handles it.
                        IEnumerable<AddressViewModel> contactAddresses = WELNEFENMainViewModel.AddressesViewModel.AddressViewModels
                            .Cast<AddressViewModel>()
                            .Where(model => model.Address.ContactID == selectedContact.Contact.Id);
                        if (contactAddresses != null)
                        {
                            foreach (AddressViewModel addressViewModel in contactAddresses)
                            {
                                // Linked addresses are kept but unlinked by setting ContactID to 0
                                // and saving each one individually.
                                addressViewModel.Address.ContactID = 0;
                                addressViewModel.Address.Save();
                            }
                        }
                    }
                    else
                    {
                        // A false result from Delete is only logged, and the user sees no message.
                        Logger.Log(new LogEntry("Contact : Failed to delete contact " + selectedContact.Contact));
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any step end up here, so a failure partway through can leave
                // some of the updates above already applied.
                ExceptionHandler.HandleException(ex, "Error while deleting contact.", ExceptionPriority.Error);
            }
        }

        /// <summary>
        /// Asks before deleting the selected group; the stored group goes with its member links,
        /// and the list is rebuilt without it.
        /// </summary>
        private void DeleteContactGroup()
        {
            try
            {
                // If a contact rather than a group is selected, the cast gives null and nothing
                // happens.
                ContactGroupViewModel selectedGroup = this.ContactGroupsViewModel.SelectedContactGroup as ContactGroupViewModel;
                if (selectedGroup == null)
                {
                    return;
                }
                MessageBoxResult result = MessageBox.Show("Do you want to delete group " + selectedGroup.ContactGroup.Name + " ?", "Message+", MessageBoxButton.YesNo);
                // Because of short-circuit evaluation, the stored delete runs only after the user
                // answers Yes. The list is changed only when that delete reports success.
                if (result == MessageBoxResult.Yes && CommandManager.DeleteContactGroup(selectedGroup.ContactGroup))
                {
                    this.ContactGroupsViewModel.ContactGroupViewModels.Remove(selectedGroup);
                    this.ContactGroupsViewModel.LoadContactGroups();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Error while deleting group.", ExceptionPriority.Error);
            }
        }

        void _groupCreationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.PropertyName))
            {
                switch (e.PropertyName)
                {
                    case "Command":
                        // Cancelling and saving both lead back to the groups view. The two
                        // branches differ only in which child command caused them.
                        if (this.GroupCreationViewModel.Command == GroupCreationViewModelCommands.cancelGroupCreation)
                        {
                            this.Command = ContactGroupsWindowViewModelCommands.ShowGroupsView;
                        }
                        else if (this.GroupCreationViewModel.Command == GroupCreationViewModelCommands.saveGroup)
                        {
                            this.Command = ContactGroupsWindowViewModelCommands.ShowGroupsView;
                        }
                        else if (this.GroupCreationViewModel.Command == GroupCreationViewModelCommands.saveGroupCompose)
                        {
                            // Saving with compose maps to its own window command, separate from
                            // the plain save that returns to the groups list.
                            this.Command = ContactGroupsWindowViewModelCommands.SaveComposeView;
                        }
                        else if (this.GroupCreationViewModel.Command == GroupCreationViewModelCommands.addNewMember)
                        {
                            this.Command = ContactGroupsWindowViewModelCommands.AddNewMember;
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
