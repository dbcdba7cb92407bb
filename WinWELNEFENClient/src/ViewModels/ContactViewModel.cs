/*
 * Edits a single Contact and the phone numbers and email addresses attached to it, then writes the
 * changes back. Names and the chosen picture are held as editable copies, and Contact is only
 * updated when a save runs. Typed address text goes through validation and a lookup of stored
 * addresses by content. It then becomes an AddressViewModel held in AssociatedAddresses (what is
 * shown) and AddedAddresses (what to attach on save); removals wait in RemovedAddresses (what to
 * detach). OnSaveNewContact (bound to a command) and SaveContact (called directly) save Contact
 * first, then give pending addresses its Id. OnSaveNewContact also starts a background push to the
 * web address book. Cancelling or a failed save drops the pending lists and reloads the editable
 * copies from Contact.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Media.Imaging;

using WinWELNEFENCommon.Enums;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENClient.Helpers;
using System.Threading;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENClient.WebAddressBook;
using WinWELNEFENClient.Utilities;
using System.Text.RegularExpressions;

namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// Equals and GetHashCode delegate to the wrapped Contact, so every Contains and Remove on a
    /// ContactViewModel collection matches on the contact rather than on the view model instance.
    /// </summary>
    public class ContactViewModel : BaseViewModel
    {
        #region Constructor

        /// <summary>
        /// Wraps an existing Contact. Names and picture start as copies of the contact's values, so
        /// edits stay local until a save copies them back.
        /// </summary>
        public ContactViewModel(Contact contact)
        {
            Contact = contact;
            if (Contact == null)
            {
                // Rejected up front because the PicturePath getter, called a few lines below, and
                // every save path dereference Contact.
                throw new Exception("Contact is Null in ContactViewModel");
            }

            // Removing before adding keeps exactly one subscription of the handler to this
            // object's own change events.
            PropertyChanged -= Contact_PropertyChanged;
            PropertyChanged += Contact_PropertyChanged;

            // New addresses default to CELL until the user picks another type from ContentTypes.
            SelectedContentType = ContentType.CELL.ToString();
            // PicturePath falls back to the bundled no-avatar image, so a contact without a
            // picture starts with that pack path selected rather than an empty one. The save
            // routines treat SelectedPicturePath equal to PicturePath as "picture unchanged".
            SelectedPicturePath = PicturePath;

            FirstName = contact.FirstName;
            LastName = contact.LastName;
            // The save flag starts from the initial first name. Later edits keep it in step
            // through Contact_PropertyChanged.
            if (string.IsNullOrWhiteSpace(FirstName))
            {
                IsSaveContactCommandEnbaled = false;

            }
            else
            {
                IsSaveContactCommandEnbaled = true;

            }
        }

        #endregion

        #region PROPERTIES

        /// <summary>
        /// The wrapped model. Its setter raises no change notification, and Equals, GetHashCode and
        /// the PicturePath getter all read it directly.
        /// </summary>
        Contact _contact;
        public Contact Contact
        {
            get
            {
                return _contact;
            }
            set
            {
                _contact = value;
            }
        }

        private string _addressContent;
        /// <summary>
        /// Text typed for the next phone number or email. The save-address flag follows whether it
        /// is blank: for example, after an address is accepted the handlers set it to String.Empty,
        /// which turns the flag off.
        /// </summary>
        public string AddressContent
        {
            get { return _addressContent; }
            set
            {
                _addressContent = value;
                RaisePropertyChanged(() => AddressContent);
                if (string.IsNullOrWhiteSpace(AddressContent))
                {
                    IsSaveAddressCommandEnbaled = false;

                }
                else
                {
                    IsSaveAddressCommandEnbaled = true;

                }
            }
        }

        /// <summary>
        /// Derived from FirstName and LastName joined by a space; the setter ignores its value and
        /// only raises the notification. With FirstName "Ann" and LastName null the result is "Ann
        /// ", because concatenation treats null as empty.
        /// </summary>
        public string FullName
        {
            get
            {
                return FirstName + " " + LastName;
            }
            set
            {
                RaisePropertyChanged(() => FullName);
            }
        }

        string _firstname;
        /// <summary>
        /// Editable copy of the first name. FullName is also notified because it is computed from
        /// this value.
        /// </summary>
        public string FirstName
        {
            get
            {
                return _firstname;
            }
            set
            {
                _firstname = value;
                RaisePropertyChanged(() => FirstName);
                RaisePropertyChanged(() => FullName);
            }
        }

        string _lastname;
        /// <summary>
        /// Editable copy of the last name. FullName is notified as well.
        /// </summary>
        public string LastName
        {
            get
            {
                return _lastname;
            }
            set
            {
                _lastname = value;
                RaisePropertyChanged(() => LastName);
                RaisePropertyChanged(() => FullName);
            }
        }

        private string _picutrePath;
        /// <summary>
        /// The getter returns Contact.PicturePath when it is not blank, otherwise the pack URI of
        /// the bundled no-avatar image. Assigning this property stores _picutrePath and raises the
        /// notification, but the value read back still comes from Contact, so callers update
        /// Contact.PicturePath first.
        /// </summary>
        public string PicturePath
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Contact.PicturePath))
                {
                    return Contact.PicturePath;
                }
                return @"/WinWELNEFENClient;component/Images/img_contact_no_avatar.png";

            }
            set
            {
                _picutrePath = value;
                RaisePropertyChanged(() => PicturePath);
            }
        }


        private string _selectedPicturePath;
        /// <summary>
        /// The picture currently chosen in the editor: either PicturePath, a file picked by
        /// OnUploadPhoto, or the copy made on save. A value different from PicturePath marks the
        /// picture as changed.
        /// </summary>
        public string SelectedPicturePath
        {
            get
            {
                return _selectedPicturePath;
            }
            set
            {
                _selectedPicturePath = value;
                RaisePropertyChanged(() => SelectedPicturePath);
            }
        }

        private string _selectedPicture;
        /// <summary>
        /// Base64-encoded image data. Only SaveContact reads it, decodes it into a file and then
        /// resets it to null.
        /// </summary>
        public string SelectedPicture
        {
            get
            {
                return _selectedPicture;
            }
            set
            {
                _selectedPicture = value;
                RaisePropertyChanged(() => SelectedPicture);
            }
        }



        /// <summary>
        /// Built anew on every read from the ContentType enum. The chosen name goes into
        /// SelectedContentType, and the save code parses it back with a case-insensitive
        /// Enum.Parse.
        /// </summary>
        public List<string> ContentTypes
        {
            get
            {
                // One name per type: the data library's other spellings share their values.
                return Enum.GetValues(typeof(ContentType)).Cast<ContentType>().Distinct().Select(type => type.ToString()).ToList();
            }
        }

        private string _selectedContentType;
        /// <summary>
        /// String name of a ContentType. "SOCIAL" switches OnSaveAddress to email validation; any
        /// other value is validated as a phone number.
        /// </summary>
        public string SelectedContentType
        {
            get
            {
                return _selectedContentType;
            }
            set
            {
                _selectedContentType = value;
                RaisePropertyChanged(() => SelectedContentType);
            }
        }


        ObservableCollection<AddressViewModel> _associatedAddresses;
        /// <summary>
        /// Loaded lazily from SharedDataService on first read and cached afterwards; assigning null
        /// makes the next read reload it. Entries already present by AddressViewModel equality are
        /// skipped. If the service returns null, the empty collection is still cached, so no reload
        /// happens until the property is reset to null.
        /// </summary>
        public ObservableCollection<AddressViewModel> AssociatedAddresses
        {
            get
            {
                if (_associatedAddresses == null)
                {
                    _associatedAddresses = new ObservableCollection<AddressViewModel>();

                    List<AddressViewModel> associateadddresses = SharedDataService.GetAddressViewModelForContact(this);

                    if (associateadddresses == null)
                        return _associatedAddresses;

                    foreach (AddressViewModel address in associateadddresses)
                    {
                        if (!_associatedAddresses.Contains(address))
                            _associatedAddresses.Add(address);
                    }
                }
                return _associatedAddresses;

            }
            set
            {
                _associatedAddresses = value;
                RaisePropertyChanged(() => AssociatedAddresses);
            }
        }

        List<AddressViewModel> _addedAddresses;
        /// <summary>
        /// Addresses to attach to this contact on the next save. A save assigns them Contact.Id and
        /// saves each one; cancel and failed saves clear the list. Created on first read.
        /// </summary>
        public List<AddressViewModel> AddedAddresses
        {
            get
            {
                if (_addedAddresses == null)
                {
                    _addedAddresses = new List<AddressViewModel>();
                }
                return _addedAddresses;
            }
            set
            {
                _addedAddresses = value;
                RaisePropertyChanged(() => AddedAddresses);
            }
        }

        List<AddressViewModel> _removedAddresses;
        /// <summary>
        /// Addresses to detach from this contact on the next save. A save sets their ContactID to 0
        /// when they have a stored Id. Created on first read.
        /// </summary>
        public List<AddressViewModel> RemovedAddresses
        {
            get
            {
                if (_removedAddresses == null)
                {
                    _removedAddresses = new List<AddressViewModel>();
                }
                return _removedAddresses;
            }
            set
            {
                _removedAddresses = value;
                RaisePropertyChanged(() => RemovedAddresses);
            }
        }

        ContactViewModelCommands _command;
        /// <summary>
        /// Outcome of the last save or cancel handler, raised so that observers can react.
        /// </summary>
        public ContactViewModelCommands Command
        {
            get
            {
                return _command;
            }
            set
            {
                _command = value;
                RaisePropertyChanged(() => Command);
            }
        }

        bool _isSaveAddressCommandEnbaled;
        /// <summary>
        /// Driven only by AddressContent being blank or not. SaveAddressCommand's can-execute
        /// always returns true, so this flag reaches the view only through bindings.
        /// </summary>
        public bool IsSaveAddressCommandEnbaled
        {
            get
            {
                return _isSaveAddressCommandEnbaled;
            }
            set
            {
                _isSaveAddressCommandEnbaled = value;
                RaisePropertyChanged(() => IsSaveAddressCommandEnbaled);
            }

        }


        DelegateCommand _uploadPhotoCommand = null;
        /// <summary>
        /// Created on first read with a can-execute that always returns true; OnUploadPhoto runs on
        /// execute.
        /// </summary>
        public DelegateCommand UploadPhotoCommand
        {
            get
            {
                if (_uploadPhotoCommand == null)
                    _uploadPhotoCommand = new DelegateCommand(OnUploadPhoto, () => true);
                return _uploadPhotoCommand;

            }
            set
            {
                _uploadPhotoCommand = value;
            }
        }

        DelegateCommand _saveContactCommand = null;
        /// <summary>
        /// Executes OnSaveNewContact. Its can-execute always returns true;
        /// IsSaveContactCommandEnbaled carries the first-name rule separately.
        /// </summary>
        public DelegateCommand SaveContactCommand
        {
            get
            {
                if (_saveContactCommand == null)
                    _saveContactCommand = new DelegateCommand(OnSaveNewContact, () => true);
                return _saveContactCommand;
            }
            set
            {
                _saveContactCommand = value;

            }
        }

        bool _isSaveContactCommandEnbaled;
        /// <summary>
        /// True exactly when FirstName is not blank. The constructor and Contact_PropertyChanged
        /// keep it in step.
        /// </summary>
        public bool IsSaveContactCommandEnbaled
        {
            get
            {
                return _isSaveContactCommandEnbaled;
            }
            set
            {
                _isSaveContactCommandEnbaled = value;
                RaisePropertyChanged(() => IsSaveContactCommandEnbaled);
            }

        }



        DelegateCommand _cancelContactCreateCommand = null;
        /// <summary>
        /// Executes OnCancelNewContact, which discards pending address changes and restores names
        /// and picture from Contact.
        /// </summary>
        public DelegateCommand CancelContactCreateCommand
        {
            get
            {
                if (_cancelContactCreateCommand == null)
                    _cancelContactCreateCommand = new DelegateCommand(OnCancelNewContact, () => true);
                return _cancelContactCreateCommand;
            }
            set
            {
                _cancelContactCreateCommand = value;

            }
        }



        DelegateCommand _saveAddressCommand = null;
        /// <summary>
        /// Executes OnSaveAddress, the interactive path that validates AddressContent and stages it
        /// as a pending address.
        /// </summary>
        public DelegateCommand SaveAddressCommand
        {
            get
            {
                if (_saveAddressCommand == null)
                    _saveAddressCommand = new DelegateCommand(OnSaveAddress, () => true);
                return _saveAddressCommand;
            }
            set
            {
                _saveAddressCommand = value;
            }
        }

        DelegateCommand _removeAddressCommand = null;
        /// <summary>
        /// Its handler takes the command parameter, which must be an AddressViewModel; any other
        /// parameter is ignored.
        /// </summary>
        public DelegateCommand RemoveAddressCommand
        {
            get
            {
                if (_removeAddressCommand == null)
                    _removeAddressCommand = new DelegateCommand(OnRemoveAddress, () => true);
                return _removeAddressCommand;
            }
            set
            {
                _removeAddressCommand = value;
            }
        }

        #endregion

        #region PROPERTY CHANGED HANDLERS


        /// <summary>
        /// Listens to this view model's own notifications. Only FirstName changes matter: they
        /// recompute the save-contact flag so the view can enable or disable saving as the user
        /// types.
        /// </summary>
        void Contact_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "FirstName":
                    if (string.IsNullOrWhiteSpace(FirstName))
                    {
                        IsSaveContactCommandEnbaled = false;

                    }
                    else
                    {
                        IsSaveContactCommandEnbaled = true;

                    }
                    break;
            }
        }

        #endregion

        #region COMMAND HANDLERS

        /// <summary>
        /// Only records the chosen file in SelectedPicturePath. Copying into the contact images
        /// folder happens on save, so cancelling leaves nothing behind on disk.
        /// </summary>
        private void OnUploadPhoto()
        {
            try
            {

                OpenFileDialog openDialog = new OpenFileDialog();
                openDialog.Title = "Select contact photo";
                openDialog.Multiselect = false;
                // Three filter entries: all supported types together, JPEG only, and PNG only.
                openDialog.Filter = "All supported graphics|*.jpg;*.jpeg;*.png" +
                    "|JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg" +
                  "|Portable Network Graphic (*.png)|*.png";

                var result = openDialog.ShowDialog();
                if (result == true)
                {
                    string fileName = openDialog.FileName;
                    // Path.Combine with a single argument returns it unchanged, so path is the
                    // selected file name.
                    string path = Path.Combine(fileName);
                    string ext = Path.GetExtension(openDialog.FileName);
                    // Lower-casing lets ".JPG" or ".Png" pass the check below. Any other extension
                    // is ignored without a message and the previous selection stays.
                    ext = ext.ToLower();
                    if (!string.IsNullOrEmpty(ext))
                    {
                        if (ext == ".jpg" || ext == ".jpeg" || ext == ".png")
                        {
                            SelectedPicturePath = path;
                        }
                    }

                }

            }
            catch (Exception e)
            {
                // Dialog and file errors are reported through ExceptionHandler with high priority
                // instead of being raised to the command.
                ExceptionHandler.HandleException(e, "Error while uploading contact photo: " + e.Message, ExceptionPriority.High);
            }
        }

        /// <summary>
        /// Interactive address entry. The checks run in order: contact present, first name given,
        /// name not already used, content not blank, format valid for the selected type, and not
        /// already staged or shown. A message box explains the first check that fails. The typed
        /// content is then looked up among stored addresses, and one of three branches stages it.
        /// </summary>
        void OnSaveAddress()
        {
            try
            {
                if (Contact == null)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(FirstName))
                {
                    MessageBox.Show("Please provide Contact First Name", "Message+");
                    return;
                }

                // The name check runs here too, so an address cannot be staged while the contact's
                // name clashes with another contact.
                if (WELNEFENMainViewModel.ContactsViewModel.IsContactNamePresent(this))
                {
                    MessageBox.Show("Contact with the same name already present.", "Message+");
                    return;
                }

                if (string.IsNullOrWhiteSpace(AddressContent))
                {
                    MessageBox.Show("Please provide Phone Number or Email-id", "Message+");
                    return;
                }

                // SOCIAL is the email type; every other type is validated as a phone number
                // through CommonUtility, not through this class's private helpers.
                if (SelectedContentType.Equals(ContentType.SOCIAL.ToString()))
                {
                    if (!CommonUtility.IsValidEmail(AddressContent))
                    {
                        MessageBox.Show("Please enter a valid Email-id", "Message+");
                        return;
                    }
                }
                else
                {
                    if (!CommonUtility.IsValidMobileNumber(AddressContent))
                    {
                        MessageBox.Show("Please enter a valid Phone Number", "Message+");
                        return;
                    }
                }

                foreach (AddressViewModel address in AddedAddresses)
                {
                    if (address.Address.Content == AddressContent)
                    {
                        MessageBox.Show("This Phone Number/Email is already associated.", "Message+");
                        return;
                    }
                }

                foreach (AddressViewModel address in AssociatedAddresses)
                {
                    if (address.Address.Content == AddressContent)
                    {
                        MessageBox.Show("This Phone Number/Email is already associated.", "Message+");
                        return;
                    }
                }
                // Finds a stored address with the same content so that it is reused instead of
                // duplicated.
                Address oldAddress = QueryManager.GetAddressByContent(AddressContent);
                // The stored address already belongs to a contact. If that address is waiting in
                // RemovedAddresses, the user is undoing a removal from this contact and it is
                // restored with no prompt. Otherwise the user is asked whether to move it from its
                // owner.
                if (oldAddress != null && oldAddress.ContactID > 0)
                {
                    AddressViewModel vm = SharedDataService.GetAddressViewModelFor(oldAddress.Id);
                    if (vm != null && RemovedAddresses.Contains(vm))
                    {
                        RemovedAddresses.Remove(vm);
                        AddressContent = String.Empty;
                        // Re-staging it in AddedAddresses means the next save writes it again with
                        // this contact's Id, which also cancels the detach.
                        if (!AddedAddresses.Contains(vm))
                            AddedAddresses.Add(vm);

                        if (!AssociatedAddresses.Contains(vm))
                            AssociatedAddresses.Add(vm);
                        return;
                    }

                    // If the owning contact cannot be loaded, the method returns without staging
                    // anything. If the user answers No, AddressContent stays as typed.
                    Contact contact = QueryManager.GetContactById(oldAddress.ContactID);
                    if (contact != null)
                    {
                        var result = MessageBox.Show("This Number/Email is already associated with the contact '" + contact.FirstName + " " + contact.LastName + "'. Do you want to update ? ", "Message+", MessageBoxButton.YesNo);
                        if (result == MessageBoxResult.Yes)
                        {
                            // The move is only staged here. ContactID changes, and the address
                            // leaves its former owner's AssociatedAddresses, only when this
                            // contact is saved.
                            if (vm != null)
                            {
                                try
                                {
                                    // Case-insensitive parse of the selected type name; a name
                                    // that does not parse falls back to CELL.
                                    vm.Address.ContentType = (ContentType)Enum.Parse(typeof(ContentType), SelectedContentType, true);
                                }
                                catch (Exception)
                                {
                                    vm.Address.ContentType = ContentType.CELL;
                                }

                                AddressContent = String.Empty;
                                if (!AddedAddresses.Contains(vm))
                                    AddedAddresses.Add(vm);

                                if (!AssociatedAddresses.Contains(vm))
                                    AssociatedAddresses.Add(vm);
                            }
                        }
                    }
                    return;

                }
                else if (oldAddress != null && oldAddress.ContactID == 0)
                {
                    // A stored address with no owner (ContactID 0) is reused through its shared
                    // view model and retyped to the selected type. If no view model is found,
                    // nothing is staged and the typed text stays.
                    AddressViewModel existingAddr = SharedDataService.GetAddressViewModelFor(oldAddress.Id);
                    if (existingAddr != null)
                    {
                        try
                        {
                            existingAddr.Address.ContentType = (ContentType)Enum.Parse(typeof(ContentType), SelectedContentType, true);
                        }
                        catch (Exception)
                        {
                            existingAddr.Address.ContentType = ContentType.CELL;
                        }

                        AddressContent = String.Empty;
                        // List.Remove returns false when the item is absent, so this is harmless
                        // for an address that was never queued for detaching.
                        RemovedAddresses.Remove(existingAddr);
                        if (!AddedAddresses.Contains(existingAddr))
                            AddedAddresses.Add(existingAddr);

                        if (!AssociatedAddresses.Contains(existingAddr))
                            AssociatedAddresses.Add(existingAddr);
                    }
                }
                else
                {
                    // No stored address has this content, so a new Address is built. It is written
                    // to storage only when the contact is saved, which gives it this contact's Id.
                    Address address = new Address()
                    {
                        Content = AddressContent
                    };

                    try
                    {
                        address.ContentType = (ContentType)Enum.Parse(typeof(ContentType), SelectedContentType, true);
                    }
                    catch (Exception)
                    {
                        address.ContentType = ContentType.CELL;
                    }

                    AddressViewModel associatedAddress = new AddressViewModel(address);
                    if (associatedAddress != null)
                    {
                        AddressContent = String.Empty;
                        if (!AddedAddresses.Contains(associatedAddress))
                            AddedAddresses.Add(associatedAddress);

                        if (!AssociatedAddresses.Contains(associatedAddress))
                            AssociatedAddresses.Add(associatedAddress);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. The user sees no message, and any collections already
                // changed stay as they are.
                Logger.Log(new LogEntry("OnSaveAddress: " + ex.Message + "StackTrace :  " + ex.StackTrace));
            }

        }

        /// <summary>
        /// The parameter must be exactly an AddressViewModel; the GetType comparison also rejects
        /// subclasses. The change is staged only after the user confirms.
        /// </summary>
        void OnRemoveAddress(object parms)
        {
            try
            {
                if (parms == null)
                    return;

                if (parms.GetType() != typeof(AddressViewModel))
                    return;

                AddressViewModel addVm = (AddressViewModel)parms;
                var result = MessageBox.Show("Do you really want to remove this number/email from this contact ?", "Message+", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    if (AssociatedAddresses.Contains(addVm))
                        AssociatedAddresses.Remove(addVm);

                    if (AddedAddresses.Contains(addVm))
                        AddedAddresses.Remove(addVm);

                    // The address is queued for detaching only when it is stored as belonging to
                    // this contact, even if it was also pending in AddedAddresses. On save, entries
                    // with Id 0 are skipped, so a never-stored address is simply dropped.
                    if (!RemovedAddresses.Contains(addVm) && addVm.Address.ContactID == Contact.Id)
                        RemovedAddresses.Add(addVm);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("OnRemoveAddress: " + ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Discards all staged address changes and reloads the editable fields from Contact, then
        /// reports Cancel through Command. Setting AddressContent to empty also turns the
        /// save-address flag off.
        /// </summary>
        public void OnCancelNewContact()
        {
            try
            {
                foreach (AddressViewModel vm in AddedAddresses)
                {
                    if (AssociatedAddresses.Contains(vm))
                        AssociatedAddresses.Remove(vm);
                }

                AddedAddresses.Clear();
                RemovedAddresses.Clear();
                // Null forces AssociatedAddresses to reload from SharedDataService on its next
                // read, dropping anything staged.
                AssociatedAddresses = null;
                AddressContent = string.Empty;
                // PicturePath still reads Contact.PicturePath, so any picture picked with
                // OnUploadPhoto is dropped.
                SelectedPicturePath = PicturePath;
                FirstName = Contact.FirstName;
                LastName = Contact.LastName;
                Command = ContactViewModelCommands.Cancel;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("OnCancelNewContact: " + ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Interactive save. After the same validation as OnSaveAddress plus a check for at least
        /// one address, the method runs in this order. It copies a changed picture, copies the
        /// names into Contact, saves Contact, attaches and detaches the staged addresses, then
        /// starts the web address book sync. Addresses are written only after Contact.Save()
        /// succeeds, so they take the Contact.Id as it stands after that save.
        /// </summary>
        private void OnSaveNewContact()
        {
            try
            {
                if (Contact == null)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(FirstName))
                {
                    MessageBox.Show("Please provide Contact First Name", "Message+");
                    return;
                }

                if (WELNEFENMainViewModel.ContactsViewModel.IsContactNamePresent(this))
                {
                    MessageBox.Show("Contact with the same name already present.", "Message+");
                    return;
                }

                // A contact must end up with at least one phone number or email.
                if (AssociatedAddresses.Count == 0)
                {
                    MessageBox.Show("Please add at least one address to contact.", "Message+");
                    return;
                }

                // Only a selection that differs from the current picture is copied. The
                // constructor, cancel and failed saves make the two equal.
                if (SelectedPicturePath != PicturePath)
                {
                    if (!string.IsNullOrWhiteSpace(SelectedPicturePath))
                    {
                        // For "Ann" "Lee" and a chosen "p.PNG", the name is "Ann_Lee_photo_"
                        // followed by month abbreviation, day, year, hour, minute and second
                        // joined by underscores, and then ".PNG". The extension keeps its original
                        // case. Overwriting a file of the same name is allowed by the copy below.
                        string fileName = string.Format(FirstName + "_" + LastName + "_photo_{0}{1}", DateTime.Now.ToString("MMM_dd_yyyy_HH_mm_ss"), Path.GetExtension(SelectedPicturePath));
                        // A ContactImages folder under the user's roaming application data folder,
                        // shared with SaveContact.
                        string sFolderpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Dalradex\WinWELNEFENClient\ContactImages");
                        try
                        {
                            if (!Directory.Exists(sFolderpath))
                            {
                                Directory.CreateDirectory(sFolderpath);
                            }
                            string destinationpath = Path.Combine(sFolderpath, fileName);
                            System.IO.File.Copy(SelectedPicturePath, destinationpath, true);

                            // On success the contact points at the private copy rather than the
                            // user's original file. If an IOException is caught and logged,
                            // SelectedPicturePath keeps the source path and that path is what
                            // Contact stores.
                            SelectedPicturePath = destinationpath;
                        }
                        catch (IOException ex)
                        {
                            Logger.Log(new LogEntry("Save Picture:" + ex.Message + "StackTrace :  " + ex.StackTrace));
                        }

                    }
                    // This also runs when SelectedPicturePath is blank, storing the blank value;
                    // PicturePath then falls back to the no-avatar image.
                    Contact.PicturePath = SelectedPicturePath;
                    PicturePath = SelectedPicturePath;
                }

                Contact.FirstName = FirstName;
                Contact.LastName = LastName;

                if (Contact.Save())
                {
                    // Contains uses the overridden Equals, so a list entry wrapping the same
                    // Contact counts as present.
                    if (!WELNEFENMainViewModel.ContactsViewModel.ContactViewModels.Contains(this))
                    {
                        // The add is queued on the UI dispatcher at background priority and so
                        // happens after this method returns. The check is repeated inside because
                        // another save may have added this view model in the meantime.
                        App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            try
                            {
                                if (!WELNEFENMainViewModel.ContactsViewModel.ContactViewModels.Contains(this))
                                {
                                    WELNEFENMainViewModel.ContactsViewModel.ContactViewModels.Add(this);
                                }

                            }
                            catch (Exception ex)
                            {
                                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                            }

                        }));
                    }

                    foreach (AddressViewModel vm in AddedAddresses)
                    {
                        // The address belonged to some contact. If that is another contact, it is
                        // taken out of that contact's AssociatedAddresses so it is not shown under
                        // both.
                        if (vm.Address.ContactID != 0)
                        {
                            ContactViewModel contacVm = SharedDataService.GetContactFor(vm);
                            if (contacVm.Contact.Id != Contact.Id && contacVm.AssociatedAddresses.Contains(vm))
                            {
                                contacVm.AssociatedAddresses.Remove(vm);
                            }
                        }

                        // Attaching means writing this contact's Id into the address and saving
                        // the address.
                        vm.Address.ContactID = Contact.Id;
                        vm.Address.Save();

                        if (!WELNEFENMainViewModel.AddressesViewModel.AddressViewModels.Contains(vm))
                        {
                            WELNEFENMainViewModel.AddressesViewModel.AddressViewModels.Add(vm);
                        }
                    }
                    // Cleared only after every staged address has been saved, so the next save
                    // starts with no pending additions.
                    AddedAddresses.Clear();

                    foreach (AddressViewModel vm in RemovedAddresses)
                    {
                        // Only addresses with a stored Id are detached. One created in this
                        // session and removed again never reached storage and is simply dropped.
                        if (vm.Address.Id > 0)
                        {
                            vm.Address.ContactID = 0;
                            vm.Address.Save();
                        }
                    }
                    RemovedAddresses.Clear();
                    // Re-raises "Address" on every shown address model and its view model on the
                    // UI thread, so bound views refresh the owner and type written above.
                    App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        try
                        {
                            foreach (AddressViewModel vm in AssociatedAddresses)
                            {
                                vm.Address.RaisePropertyChanged("Address");
                                vm.RaisePropertyChanged("Address");
                            }

                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                        }

                    }));


                    // The web sync runs on a worker after every successful local save. Its outcome
                    // does not affect this method, and failures are only logged in the worker.
                    System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
                    bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_savetoWebAddressBook_DoWork);
                    bw.RunWorkerCompleted +=new System.ComponentModel.RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

                    bw.RunWorkerAsync();
                }
                else
                {
                    // Failed save: Contact is reloaded and the editable names and picture are
                    // reset from it. Each staged address model is reloaded, the pending lists are
                    // emptied, and AssociatedAddresses is set to null so it rebuilds from
                    // SharedDataService.
                    MessageBox.Show("Error in saving a Contact !", "Message+");
                    Contact.Reload();
                    FirstName = Contact.FirstName;
                    LastName = Contact.LastName;
                    // Assigning PicturePath only raises the notification; the value shown comes
                    // from the reloaded Contact.
                    PicturePath = Contact.PicturePath; ;
                    SelectedPicturePath = PicturePath;
                    foreach (AddressViewModel vm in AddedAddresses)
                    {
                        vm.Address.Reload();
                    }
                    AddedAddresses.Clear();
                    RemovedAddresses.Clear();
                    AssociatedAddresses = null;
                }
                // Set on both the success and failure paths, so observers see Save even after the
                // error message.
                Command = ContactViewModelCommands.Save;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("OnSaveNewContact: " + ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Static, so every ContactViewModel appends to the same list. Each SaveToWebAddressBook
        /// call adds the result of AddNewContact, and nothing in this class reads it.
        /// </summary>
        public static List<Boolean> webres = new List<bool>();

        /// <summary>
        /// Completion handler with no body; the worker's outcome is not reported back.
        /// </summary>
        void bw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the worker thread. A blank WebContactId or "0" means the contact has no web
        /// entry yet and is added; any other value is edited in place. Exceptions are logged and go
        /// no further.
        /// </summary>
        void bw_savetoWebAddressBook_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                if (Contact != null)
                {
                    if (string.IsNullOrWhiteSpace(Contact.WebContactId) || Contact.WebContactId == "0") //new Contact to be added in web address book
                    {
                        SaveToWebAddressBook();
                    }
                    else // Exsiting Contact
                    {
                        EditToWebAddressBook();
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("bw_savetoWebAddressBook_DoWork: " + ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Starts the same add-or-edit worker that OnSaveNewContact starts after a save. Callers
        /// use it where that sync has not happened, for example after SaveContact, which does not
        /// sync.
        /// </summary>
        public void SnycToWebAddressBook()
        {
            System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
            bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_savetoWebAddressBook_DoWork);
            bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Deletes the contact from the web address book on a background worker, as
        /// SnycToWebAddressBook adds and edits it there; one without a web id was never added.
        /// </summary>
        public void DeleteFromWebAddressBook()
        {
            if (string.IsNullOrWhiteSpace(Contact.WebContactId) || Contact.WebContactId == "0")
            {
                return;
            }
            // The request object is built on the calling thread from the current names and web id,
            // so the worker lambda only touches this copy.
            WebContact contact = new WebContact() { id = Contact.WebContactId, firstName = FirstName, lastName = LastName };
            System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
            bw.DoWork += (sender, e) => WebAddressBook.WebAddressBook.DeleteContact(contact);
            bw.RunWorkerAsync();
        }


        /// <summary>
        /// Builds a new web contact from the current names and AssociatedAddresses. CELL goes to
        /// mobiles, HOME to telHome, and OFFICE, WORK and SOCIAL to telWork, so email addresses are
        /// sent as work entries. Any other type is not sent, and no photo is included.
        /// </summary>
        void SaveToWebAddressBook()
        {
            try
            {
                WebContact contact = new WebContact();
                contact.firstName = FirstName;
                contact.lastName = LastName;

                contact.mobiles = new List<string>();
                contact.telWork = new List<string>();
                contact.telHome = new List<string>();

                contact.photo = null;

                foreach (AddressViewModel vm in AssociatedAddresses)
                {
                    switch (vm.Address.ContentType)
                    {
                        case ContentType.CELL:
                            contact.mobiles.Add(vm.Address.Content);
                            break;
                        case ContentType.HOME:
                            contact.telHome.Add(vm.Address.Content);
                            break;
                        case ContentType.OFFICE:
                        case ContentType.WORK:
                        case ContentType.SOCIAL:
                            contact.telWork.Add(vm.Address.Content);
                            break;
                        default:
                            break;
                    }
                }
                // Blocks the worker thread for one second before calling the service.
                Thread.Sleep(1000);
                bool res = WebAddressBook.WebAddressBook.AddNewContact(contact);

                // The result goes into the shared static webres list. WebContactId is not changed
                // here.
                webres.Add(res);

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("SaveToWebAddressBook: " + ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Same mapping as SaveToWebAddressBook, sent as an edit of the web entry identified by
        /// Contact.WebContactId. A blank id returns early. Unlike the DoWork check, a value of "0"
        /// would still be sent as an edit.
        /// </summary>
        void EditToWebAddressBook()
        {
            try
            {
                if (Contact == null)
                {
                    return;
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(Contact.WebContactId))
                    {
                        return;
                    }
                    else
                    {
                        EditWebContact contact = new EditWebContact();
                        contact.id = Contact.WebContactId;
                        contact.firstName = FirstName;
                        contact.lastName = LastName;

                        contact.mobiles = new List<string>();
                        contact.telWork = new List<string>();
                        contact.telHome = new List<string>();

                        foreach (AddressViewModel vm in AssociatedAddresses)
                        {
                            switch (vm.Address.ContentType)
                            {
                                case ContentType.CELL:
                                    contact.mobiles.Add(vm.Address.Content);
                                    break;
                                case ContentType.HOME:
                                    contact.telHome.Add(vm.Address.Content);
                                    break;
                                case ContentType.OFFICE:
                                case ContentType.WORK:
                                case ContentType.SOCIAL:
                                    contact.telWork.Add(vm.Address.Content);
                                    break;
                                default:
                                    break;
                            }
                        }

                        WebAddressBook.WebAddressBook.EditContact(contact);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("SaveToWebAddressBook: " + ex.Message + "StackTrace :  " + ex.StackTrace));
            }

        }

        /// <summary>
        /// Re-encodes one BitmapImage as PNG and returns the bytes. The encoder writes a single
        /// frame built from the image into an in-memory stream.
        /// </summary>
        byte[] EncodeImage(BitmapImage bitmapImage)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                encoder.Save(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Picks the address to show for the contact, by type priority CELL, then OFFICE, HOME,
        /// WORK and SOCIAL; within a type the first in collection order wins. For [HOME "a", OFFICE
        /// "b"] it returns "b". Returns null when no address matches or when an exception is
        /// logged.
        /// </summary>
        public AddressViewModel GetDefaultAddressVM()
        {
            try
            {
                AddressViewModel address = AssociatedAddresses.Cast<AddressViewModel>().Where(add => add.Address.ContentType == ContentType.CELL).FirstOrDefault();
                if (address != null) return address;
                address = AssociatedAddresses.Cast<AddressViewModel>().Where(add => add.Address.ContentType == ContentType.OFFICE).FirstOrDefault();
                if (address != null) return address;
                address = AssociatedAddresses.Cast<AddressViewModel>().Where(add => add.Address.ContentType == ContentType.HOME).FirstOrDefault();
                if (address != null) return address;
                address = AssociatedAddresses.Cast<AddressViewModel>().Where(add => add.Address.ContentType == ContentType.WORK).FirstOrDefault();
                if (address != null) return address;
                address = AssociatedAddresses.Cast<AddressViewModel>().Where(add => add.Address.ContentType == ContentType.SOCIAL).FirstOrDefault();
                if (address != null) return address;

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
            return null;
        }


        #endregion

        /// <summary>
        /// True when con's hash code equals this view model's, which is the wrapped Contact's hash
        /// code, so the result depends on Contact.GetHashCode. A null con throws
        /// NullReferenceException.
        /// </summary>
        public bool Comapre(Contact con)
        {
            return (this.GetHashCode() == con.GetHashCode()) ? true : false;
        }

        #region  REVERSE CALL

        /// <summary>
        /// Non-interactive counterpart of OnSaveAddress: every failed check returns silently, and
        /// there are no first-name or duplicate-name checks. The type is inferred from the text
        /// rather than taken from the selector. A stored address owned by another contact is never
        /// moved here; only a pending removal from this contact is undone.
        /// </summary>
        public void SaveAddress()
        {
            if (string.IsNullOrWhiteSpace(AddressContent))
            {
                return;
            }

            // Text containing '@' is treated as an email and forces SelectedContentType to SOCIAL.
            // Other text keeps whatever type is selected, for example HOME.
            if (AddressContent.Contains("@")) //Email
            {
                if (!CommonUtility.IsValidEmail(AddressContent))
                {
                    return;
                }
                SelectedContentType = ContentType.SOCIAL.ToString();
            }
            else
            {
                if (!CommonUtility.IsValidMobileNumber(AddressContent))
                {
                    return;
                }
            }

            // Exact, case-sensitive match against staged and shown addresses, as in OnSaveAddress.
            foreach (AddressViewModel address in AddedAddresses)
            {
                if (address.Address.Content == AddressContent)
                {
                    return;
                }
            }

            foreach (AddressViewModel address in AssociatedAddresses)
            {
                if (address.Address.Content == AddressContent)
                {
                    return;
                }
            }
            Address oldAddress = QueryManager.GetAddressByContent(AddressContent);
            if (oldAddress != null && oldAddress.ContactID > 0)
            {
                AddressViewModel vm = SharedDataService.GetAddressViewModelFor(oldAddress.Id);
                if (vm != null && RemovedAddresses.Contains(vm))
                {
                    RemovedAddresses.Remove(vm);
                    AddressContent = String.Empty;
                    if (!AddedAddresses.Contains(vm))
                        AddedAddresses.Add(vm);

                    if (!AssociatedAddresses.Contains(vm))
                        AssociatedAddresses.Add(vm);
                    return;
                }
                // Owned by a contact and not awaiting removal here: nothing is staged and
                // AddressContent keeps the text.
                return;
            }
            else if (oldAddress != null && oldAddress.ContactID == 0)
            {
                // An unowned stored address is reused and retyped. Unlike OnSaveAddress, it is not
                // taken out of RemovedAddresses.
                AddressViewModel existingAddr = SharedDataService.GetAddressViewModelFor(oldAddress.Id);
                if (existingAddr != null)
                {
                    try
                    {
                        existingAddr.Address.ContentType = (ContentType)Enum.Parse(typeof(ContentType), SelectedContentType, true);
                    }
                    catch (Exception)
                    {
                        existingAddr.Address.ContentType = ContentType.CELL;
                    }

                    AddressContent = String.Empty;
                    if (!AddedAddresses.Contains(existingAddr))
                        AddedAddresses.Add(existingAddr);

                    if (!AssociatedAddresses.Contains(existingAddr))
                        AssociatedAddresses.Add(existingAddr);
                }
            }
            else
            {
                // New address with the inferred or selected type; an unparsable type name falls
                // back to CELL.
                Address address = new Address()
                {
                    Content = AddressContent
                };

                try
                {
                    address.ContentType = (ContentType)Enum.Parse(typeof(ContentType), SelectedContentType, true);
                }
                catch (Exception)
                {
                    address.ContentType = ContentType.CELL;
                }


                AddressViewModel associatedAddress = new AddressViewModel(address);
                if (associatedAddress != null)
                {
                    AddressContent = String.Empty;
                    if (!AddedAddresses.Contains(associatedAddress))
                        AddedAddresses.Add(associatedAddress);

                    if (!AssociatedAddresses.Contains(associatedAddress))
                        AssociatedAddresses.Add(associatedAddress);
                }

            }
        }

        /// <summary>
        /// Non-interactive save that reports success as a bool. It returns false when a check
        /// fails, when Contact.Save() fails, or after a logged exception. It shows no messages,
        /// does not change Command and does not start the web sync. It also accepts a picture as
        /// base64 data in SelectedPicture.
        /// </summary>
        public bool SaveContact()
        {
            try
            {
                if (Contact == null)
                {
                    return false;
                }

                if (string.IsNullOrWhiteSpace(FirstName))
                {
                    return false;
                }

                if (WELNEFENMainViewModel.ContactsViewModel.IsContactNamePresent(this))
                {
                    return false;
                }

                // A contact must have at least one address, as in OnSaveNewContact.
                if (AssociatedAddresses.Count == 0)
                {
                    return false;
                }

                // Copies only a changed, non-blank selection, and skips the bundled no-avatar path
                // that the constructor selects for contacts without a picture. Unlike
                // OnSaveNewContact, a blank selection leaves Contact.PicturePath unchanged.
                if (SelectedPicturePath != PicturePath && !string.IsNullOrWhiteSpace(SelectedPicturePath) && !string.IsNullOrWhiteSpace(PicturePath) && !SelectedPicturePath.Contains("img_contact_no_avatar.png"))
                {
                    string fileName = string.Format(FirstName + "_" + LastName + "_photo_{0}{1}", DateTime.Now.ToString("MMM_dd_yyyy_HH_mm_ss"), Path.GetExtension(SelectedPicturePath));
                    string sFolderpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Dalradex\WinWELNEFENClient\ContactImages");
                    try
                    {
                        if (!Directory.Exists(sFolderpath))
                        {
                            Directory.CreateDirectory(sFolderpath);
                        }
                        string destinationpath = Path.Combine(sFolderpath, fileName);
                        System.IO.File.Copy(SelectedPicturePath, destinationpath, true);
                        SelectedPicturePath = destinationpath;
                    }
                    catch (IOException ex)
                    {
                        Logger.Log(new LogEntry("Save Picture:" + ex.Message + "StackTrace :  " + ex.StackTrace));
                    }

                    // Inside the changed-picture branch, so after a logged IOException Contact
                    // stores the source path instead of a copy.
                    Contact.PicturePath = SelectedPicturePath;
                    PicturePath = SelectedPicturePath;
                }

                // A base64 picture in SelectedPicture is written after, and takes precedence over,
                // any copied file. Its extension is taken from SelectedPicturePath, so it may be
                // empty. Like the copy path, this one creates the folder when it is missing.
                if (!string.IsNullOrWhiteSpace(SelectedPicture))
                {
                    //Creates a file stream that is used to write a file  
                    try
                    {
                        // Invalid base64 throws FormatException, which is logged below, and the
                        // picture set by the copy step, if any, is kept.
                        byte[] b = Convert.FromBase64String(SelectedPicture);
                        string fileName = string.Format(FirstName + "_" + LastName + "_photo_{0}{1}", DateTime.Now.ToString("MMM_dd_yyyy_HH_mm_ss"), Path.GetExtension(SelectedPicturePath));
                        // The trailing separator lets the file name be appended with += below.
                        string sFolderpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Dalradex\WinWELNEFENClient\ContactImages\");
                        // Directory.CreateDirectory does nothing when the folder already exists,
                        // so no existence check is needed.
                        Directory.CreateDirectory(sFolderpath);
                        sFolderpath += fileName;
                        // FileMode.Create replaces a file of the same name.
                        using (FileStream f = new FileStream(sFolderpath, System.IO.FileMode.Create))
                        {
                            f.Write(b, 0, b.Length);
                            f.Flush();
                            f.Close();
                        }


                        Contact.PicturePath = sFolderpath;
                        PicturePath = sFolderpath;
                        SelectedPicturePath = sFolderpath;
                        // Cleared so that a later save does not write the same image again.
                        SelectedPicture = null;

                    }
                    catch (Exception ex)
                    {
                        Logger.Log(new LogEntry("Save Picture:" + ex.Message + "StackTrace :  " + ex.StackTrace));
                    }

                }
                Contact.FirstName = FirstName;
                Contact.LastName = LastName;

                if (Contact.Save())
                {

                    if (!WELNEFENMainViewModel.ContactsViewModel.ContactViewModels.Contains(this))
                    {
                        // Same deferred add to the contacts list as OnSaveNewContact, here queued
                        // at normal dispatcher priority.
                        App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            try
                            {
                                if (!WELNEFENMainViewModel.ContactsViewModel.ContactViewModels.Contains(this))
                                {
                                    WELNEFENMainViewModel.ContactsViewModel.ContactViewModels.Add(this);
                                }

                            }
                            catch (Exception ex)
                            {
                                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                            }

                        }));
                    }

                    // Same attach loop as OnSaveNewContact: the address is taken from another
                    // owner's list, given this contact's Id, saved and added to the global
                    // addresses list.
                    foreach (AddressViewModel vm in AddedAddresses)
                    {
                        if (vm.Address.ContactID != 0)
                        {
                            ContactViewModel contacVm = SharedDataService.GetContactFor(vm);
                            if (contacVm.Contact.Id != Contact.Id && contacVm.AssociatedAddresses.Contains(vm))
                            {
                                contacVm.AssociatedAddresses.Remove(vm);
                            }
                        }

                        vm.Address.ContactID = Contact.Id;
                        vm.Address.Save();

                        if (!WELNEFENMainViewModel.AddressesViewModel.AddressViewModels.Contains(vm))
                        {
                            WELNEFENMainViewModel.AddressesViewModel.AddressViewModels.Add(vm);
                        }
                    }
                    AddedAddresses.Clear();

                    // Only addresses with a stored Id are detached, by setting ContactID to 0 and
                    // saving.
                    foreach (AddressViewModel vm in RemovedAddresses)
                    {
                        if (vm.Address.Id > 0)
                        {
                            vm.Address.ContactID = 0;
                            vm.Address.Save();
                        }
                    }
                    RemovedAddresses.Clear();
                    App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        try
                        {
                            foreach (AddressViewModel vm in AssociatedAddresses)
                            {
                                vm.Address.RaisePropertyChanged("Address");
                                vm.RaisePropertyChanged("Address");
                            }

                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                        }

                    }));
                    // Returned before the queued UI refresh has run.
                    return true;
                }
                else
                {

                    // Same rollback as OnSaveNewContact, which also drops any base64 picture still
                    // pending.
                    Contact.Reload();
                    FirstName = Contact.FirstName;
                    LastName = Contact.LastName;
                    PicturePath = Contact.PicturePath; ;
                    SelectedPicturePath = PicturePath;
                    SelectedPicture = null;
                    foreach (AddressViewModel vm in AddedAddresses)
                    {
                        vm.Address.Reload();
                    }
                    AddedAddresses.Clear();
                    RemovedAddresses.Clear();
                    AssociatedAddresses = null;
                    return false;
                }

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry("OnSaveNewContact: " + ex.Message + "StackTrace :  " + ex.StackTrace));
            }
            // Reached only after an exception has been logged.
            return false;
        }


        #endregion
        /// <summary>
        /// Two view models are equal when their wrapped Contacts have equal hash codes. The
        /// Contains checks on ContactViewModels and the list equality of ContactViewModel items
        /// rely on this.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (!(obj is ContactViewModel))
                return false;
            ContactViewModel con = (ContactViewModel)obj;
            if (this.GetHashCode() == con.GetHashCode())
                return true;
            else
                return false;
        }

        /// <summary>
        /// Delegates to the wrapped Contact, so equal contacts land in the same hash bucket
        /// whichever view model wraps them.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Contact.GetHashCode();
        }


        #region Helpers

        /// <summary>
        /// Accepts exactly ten ASCII digits, or '+' followed by exactly twelve. "9876543210" and
        /// "+919876543210" pass; "98765 43210" and "+9876543210" fail. Blank input returns false,
        /// and a regex error is logged and also gives false.
        /// </summary>
        private bool IsValidMobileNumber(string value)
        {
            bool result = false;
            const string PATTERN = "^[0-9]{10}$|^[+][0-9]{12}$";
            try
            {
                if (string.IsNullOrEmpty(value))
                    return false;

                string token = value;

                if (Regex.IsMatch(token, PATTERN))
                {
                    result = true;
                }
            }

            catch (Exception ex)
            {
                Logger.Log(new LogEntry("IsValidMobileNumber: " + ex.Message + "StackTrace :  " + ex.StackTrace));
            }
            return result;
        }

        private bool IsValidEmail(string value)
        {
            bool result = false;

            const string PATTERN1 = @"^([0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$";

            const string PATTERN2 = @"^[\w-\.]+@([\w-]+\.)+[\w-]{2,4}$";

            const string PATTERN3 = @"^([a-zA-Z0-9_\-\.]+)@([a-zA-Z0-9_\-\.]+)\.([a-zA-Z]{2,5})$";

            const string PATTERN4 = @"^(?:[a-zA-Z0-9_'^&amp;/+-])+(?:\.(?:[a-zA-Z0-9_'^&amp;/+-])+)*@(?:(?:\[?(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?))\.){3}(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\]?)|(?:[a-zA-Z0-9-]+\.)+(?:[a-zA-Z]){2,}\.?)$";
            try
            {
                if (string.IsNullOrEmpty(value))
                    return false;

                string token = value;

                if (Regex.IsMatch(token, PATTERN1) | Regex.IsMatch(token, PATTERN2) | Regex.IsMatch(token, PATTERN3) | Regex.IsMatch(token, PATTERN4))
                {
                    result = true;
                }
            }

            catch (Exception ex)
            {
                Logger.Log(new LogEntry("IsValidEmail: " + ex.Message + "StackTrace :  " + ex.StackTrace));
            }
            return result;
        }
        #endregion


    }

}
