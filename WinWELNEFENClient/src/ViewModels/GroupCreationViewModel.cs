/*
 * A form model for creating a contact group holds the group name, an optional picture and a list
 * of member addresses, and exposes commands that do the work. Choosing a photo only records the
 * source file, builds a time-stamped file name and ensures the ContactImages folder exists. Saving
 * then copies that file into the folder, checks that the name is unused, stores the group and
 * links each member's address to it. Each handler reports its outcome by setting Command, whose
 * change notification carries the result out. The upload fields are shared between OnUploadPhoto
 * and CopyUploadedImage, so the copy depends on an earlier upload in the same form.
 */
#region Using directives.


using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using WinForms = System.Windows.Forms;
using WinWELNEFENCommon;
using WinWELNEFENCommon.Enums;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENClient.Helpers;



#endregion

namespace WinWELNEFENClient.ViewModels
{
    public class GroupCreationViewModel : BaseViewModel
    {
        #region private members

        private string _groupName;
        private string _groupPicturePath;
        private ContactGroup _contactGroup;
        private ObservableCollection<AddressViewModel> _members;
        private AddressesViewModel _addresses;
        /// <summary>
        /// These four fields carry state from OnUploadPhoto to CopyUploadedImage; CopyUploadedImage
        /// resets the two path fields to null once it has run.
        /// </summary>
        private string sourceFilePath = string.Empty;
        private string targetPath = string.Empty;
        private string contactImagesPath = string.Empty;
        private string fileName = string.Empty;
        AddressViewModel _selectedMember;
        GroupCreationViewModelCommands _command;
        DelegateCommand _addMemberCommand;
        DelegateCommand _uploadPhotoCommand;
        DelegateCommand _saveGroupCommand;
        DelegateCommand _saveGroupComposeCommand;
        DelegateCommand _cancelGroupCreationCommand;


        #endregion




        #region Constructor

        /// <summary>
        /// Nothing is built here; ContactGroup, Members and every command are created the first
        /// time their property is read.
        /// </summary>
        public GroupCreationViewModel()
        {

        }
        #endregion

        public string GroupName
        {
            get
            {
                return _groupName;
            }
            set
            {
                if (_groupName != value)
                {
                    _groupName = value;
                }
                // The notification is raised even when the value is unchanged, so assigning the
                // same name still notifies listeners.
                RaisePropertyChanged(() => GroupName);
            }
        }

        public string GroupPicturePath
        {
            get
            {
                return _groupPicturePath;
            }
            set
            {
                if (_groupPicturePath != value)
                {
                    _groupPicturePath = value;
                    // Unlike GroupName, this property notifies only when the path actually
                    // changes.
                    RaisePropertyChanged(() => GroupPicturePath);
                }
            }
        }
        public ContactGroup ContactGroup
        {
            get
            {
                if (_contactGroup == null)
                {
                    // Created on first read, so SaveGroup always has an object to fill in.
                    _contactGroup = new ContactGroup();
                }

                return _contactGroup;
            }
            set
            {
                if (_contactGroup != value)
                {
                    _contactGroup = value;
                    RaisePropertyChanged(() => ContactGroup);
                }

            }
        }
        public ObservableCollection<AddressViewModel> Members
        {
            get
            {
                if (_members == null)
                {
                    _members = new ObservableCollection<AddressViewModel>();
                }

                return _members;
            }
            set
            {
                if (_members != value)
                {
                    _members = value;
                }
                // Notifies even when the same collection is assigned again.
                RaisePropertyChanged(() => Members);
            }
        }


        /// <summary>
        /// Lazily takes the shared addresses view model from WELNEFENMainViewModel on first access and
        /// keeps that reference afterwards.
        /// </summary>
        public AddressesViewModel Addresses
        {
            get
            {
                if (_addresses == null)
                {
                    _addresses = WELNEFENMainViewModel.AddressesViewModel;
                }

                return _addresses;
            }
        }


        public AddressViewModel SelectedMember
        {
            get
            {
                return _selectedMember;
            }

            set
            {
                if (_selectedMember != value)
                {
                    _selectedMember = value;
                }

                RaisePropertyChanged(() => SelectedMember);
            }
        }

        public GroupCreationViewModelCommands Command
        {
            get
            {
                return _command;
            }
            set
            {
                if (_command != value)
                {
                    _command = value;
                }
                // Raised outside the check, so setting the same command twice in a row, such as a
                // second cancel, still notifies listeners each time.
                RaisePropertyChanged(() => Command);
            }
        }

        public DelegateCommand AddMemberCommand
        {
            get
            {
                if (_addMemberCommand == null)
                {
                    // The can-execute delegate always returns true, so the command is never
                    // disabled; any validation happens inside the handler.
                    _addMemberCommand = new DelegateCommand(OnAddMember, () => { return true; });
                }

                return _addMemberCommand;
            }
            set
            {
                // Assigning null here makes the getter build a fresh command on its next read.
                _addMemberCommand = value;
                RaisePropertyChanged(() => AddMemberCommand);
            }
        }

        public DelegateCommand UploadPhotoCommand
        {
            get
            {
                if (_uploadPhotoCommand == null)
                {
                    _uploadPhotoCommand = new DelegateCommand(OnUploadPhoto, () => { return true; });
                }

                return _uploadPhotoCommand;
            }
            set
            {
                _uploadPhotoCommand = value;
                RaisePropertyChanged(() => UploadPhotoCommand);
            }
        }

        public DelegateCommand SaveGroupCommand
        {
            get
            {
                if (_saveGroupCommand == null)
                {
                    _saveGroupCommand = new DelegateCommand(OnSaveGroup, () => { return true; });
                }

                return _saveGroupCommand;
            }
            set
            {
                _saveGroupCommand = value;
                RaisePropertyChanged(() => SaveGroupCommand);
            }
        }

        public DelegateCommand SaveGroupComposeCommand
        {
            get
            {
                if (_saveGroupComposeCommand == null)
                {
                    _saveGroupComposeCommand = new DelegateCommand(OnSaveGroupCompose, () => { return true; });
                }

                return _saveGroupComposeCommand;
            }
            set
            {
                _saveGroupComposeCommand = value;
                RaisePropertyChanged(() => SaveGroupComposeCommand);
            }
        }

        public DelegateCommand CancelGroupCreationCommand
        {
            get
            {
                if (_cancelGroupCreationCommand == null)
                {
                    _cancelGroupCreationCommand = new DelegateCommand(OnCancelGroupCreation, () => { return true; });
                }

                return _cancelGroupCreationCommand;
            }
            set
            {
                _cancelGroupCreationCommand = value;
                RaisePropertyChanged(() => CancelGroupCreationCommand);
            }
        }

        #region Behaviour.

        private void OnAddMember()
        {
            // Only signals the request through Command; no member is added here.
            Command = GroupCreationViewModelCommands.addMember;
        }

        private void OnUploadPhoto()
        {
            try
            {
                OpenFileDialog uploadGroupPictureDialog = new OpenFileDialog();
                uploadGroupPictureDialog.Title = "Select group avtar";
                uploadGroupPictureDialog.Multiselect = false;
                // Each pair of pipe-separated parts is a label and its patterns, giving three
                // entries, the first combining both image types.
                uploadGroupPictureDialog.Filter = "All supported graphics|*.jpg;*.jpeg;*.png|" +
                  "JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg|" +
                  "Portable Network Graphic (*.png)|*.png";

                // ShowDialog returns a nullable bool; a cancelled dialog or a null result leaves
                // everything unchanged.
                bool? result = uploadGroupPictureDialog.ShowDialog();
                if (result == true)
                {
                    string extension = Path.GetExtension(uploadGroupPictureDialog.FileName);
                    // The comparison ignores case, so .jpg, .jpeg and .png in any case pass.
                    // Any other file is ignored and GroupPicturePath is not changed.
                    if (null != extension && (string.Equals(extension, ".jpg", StringComparison.OrdinalIgnoreCase) || string.Equals(extension, ".jpeg", StringComparison.OrdinalIgnoreCase) || string.Equals(extension, ".png", StringComparison.OrdinalIgnoreCase)))
                    {
                        // With a single argument Path.Combine returns that path as given.
                        sourceFilePath = Path.Combine(uploadGroupPictureDialog.FileName);

                        // The name is built from the local time as month abbreviation, day, year,
                        // hour, minute and second joined by underscores, plus the original
                        // extension, so two uploads within the same second get the same name.
                        fileName = string.Format("__photo_{0}{1}",
                            DateTime.Now.ToString("MMM_dd_yyyy_HH_mm_ss"), extension);
                        // The folder sits under the current user's roaming application data
                        // folder.
                        contactImagesPath = Path.Combine(
                                           Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                            @"Dalradex\WinWELNEFENClient\ContactImages");

                        if (!Directory.Exists(contactImagesPath))
                        {
                            Directory.CreateDirectory(contactImagesPath);
                        }

                        // The picture path points at the original file for now; the copy into
                        // contactImagesPath is made only when the group is saved.
                        GroupPicturePath = sourceFilePath;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Error while uploading group image.", ExceptionPriority.High);
            }
        }

        private void OnSaveGroup()
        {
            try
            {
                // The whitespace check also rejects names such as "   ", which pass IsNullOrEmpty.
                if (!string.IsNullOrEmpty(GroupName) && !string.IsNullOrWhiteSpace(GroupName))
                {
                    if (!string.IsNullOrEmpty(GroupPicturePath))
                    {
                        // The copy runs before SaveGroup so that the path stored on ContactGroup
                        // is the copied file's path when the copy succeeds.
                        CopyUploadedImage();
                    }
                    // True means the name was already taken and nothing was stored.
                    bool groupExists = SaveGroup();
                    // The saveGroup command is raised only when a new group was actually saved.
                    if (!groupExists)
                    {
                        Command = GroupCreationViewModelCommands.saveGroup;
                    }
                }

                else
                {
                    MessageBox.Show("Group name can't be empty.", "Message+");
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Error while saving group.", ExceptionPriority.High);
            }
        }

        private void CopyUploadedImage()
        {
            try
            {
                // The group name is prefixed onto the upload's name; for group "Team" and
                // "__photo_<time>.png" the result is "Group_Team__photo_<time>.png".
                fileName = "Group_" + GroupName + fileName;
                targetPath = Path.Combine(contactImagesPath, fileName);
                // Overwrite is true, so an existing file with the same name is replaced.
                File.Copy(sourceFilePath, targetPath, true);

                // Reached only after a successful copy; if the copy throws, the exception is
                // handled here and GroupPicturePath keeps the original file's path.
                GroupPicturePath = targetPath;

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Error while uploading group image.", ExceptionPriority.High);
            }
            finally
            {
                // Runs whether or not the copy succeeded, so both paths are cleared after every
                // attempt.
                sourceFilePath = null;
                targetPath = null;
            }
        }
        /// <summary>
        /// Follows the same steps as OnSaveGroup and differs only in the command it raises and its
        /// error message.
        /// </summary>
        private void OnSaveGroupCompose()
        {
            try
            {
                if (!string.IsNullOrEmpty(GroupName) && !string.IsNullOrWhiteSpace(GroupName))
                {
                    if (!string.IsNullOrEmpty(GroupPicturePath))
                    {
                        CopyUploadedImage();
                    }
                    bool groupExists = SaveGroup();

                    if (!groupExists)
                    {
                        // Raised only when a new group was stored, as in OnSaveGroup.
                        Command = GroupCreationViewModelCommands.saveGroupCompose;
                    }
                }
                else
                {
                    MessageBox.Show("Group name can't be empty.", "Message+");
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Error while save and compose.", ExceptionPriority.High);
            }
        }

        private void OnCancelGroupCreation()
        {
            // Only signals cancellation; the entered values are left as they are.
            Command = GroupCreationViewModelCommands.cancelGroupCreation;
        }

        /// <summary>
        /// Stores the group and its member links unless the name is already in use, and returns
        /// whether that name existed.
        /// </summary>
        private bool SaveGroup()
        {
            bool isExists = false;
            try
            {
                 // The check is made before anything is written, so a duplicate name stores no
                 // group and links no address.
                 isExists = CommandManager.IsGroupExists(GroupName);
                if (!isExists)
                {
                    // The name and picture path are copied onto the ContactGroup object just
                    // before it is saved.
                    ContactGroup.Name = GroupName;
                    ContactGroup.GroupPicturePath = GroupPicturePath;
                    ContactGroup.Save();
                    // The new group's Id is read back by name after Save, and every link inserted
                    // below uses it.
                    ContactGroup.Id = CommandManager.GetGroupIdByName(ContactGroup.Name);
                    foreach (AddressViewModel member in Members)
                    {
                        // Null entries in Members are skipped.
                        if (member != null)
                        {
                            // Looking up by content means an address already stored is reused and
                            // linked rather than stored a second time.
                            Address existingAddress = QueryManager.GetAddressByContent(member.Address.Content);
                            if (existingAddress == null)
                            {
                                Address newAddress = new Address();
                                newAddress.Content = member.Address.Content;
                                // The link uses newAddress.Id, so it relies on the Id
                                // InsertAddress leaves on the object.
                                CommandManager.InsertAddress(newAddress);
                                CommandManager.InsertContactGroup_Address(ContactGroup.Id, newAddress.Id);
                            }
                            else
                            {
                                CommandManager.InsertContactGroup_Address(ContactGroup.Id, existingAddress.Id);
                            }
                        }
                    }
                }
                else
                {
                    // The caller also gets true back and raises no command, so the form stays open
                    // for a new name.
                    MessageBox.Show("Group name " + GroupName + " already exists", "Message+");
                }
            }
            catch (Exception ex)
            {
                // The exception is handled and not rethrown, so the method returns the flag as it
                // stood when the error occurred.
                ExceptionHandler.HandleException(ex, ex.Message, ExceptionPriority.High);
            }
            return isExists;
        }
        #endregion

    }
}
