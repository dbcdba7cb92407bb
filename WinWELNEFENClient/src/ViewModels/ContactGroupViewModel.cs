/*
 * Wraps a ContactGroup for display. It loads the group's member addresses through QueryManager as
 * AddressViewModel items. From those it derives up to four thumbnail paths, a member count, a
 * visibility flag and a numbered list of names. Every read of GroupMembers reruns the query,
 * replaces the stored collection and writes the count into MembersCount, so each getter that
 * touches GroupMembers triggers a fresh load.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Models;

namespace WinWELNEFENClient.ViewModels
{
    public class ContactGroupViewModel : BaseViewModel
    {
        /// <summary>
        /// May hold null when the constructor is given null; the ContactGroup getter then replaces
        /// it with an empty group.
        /// </summary>
        private ContactGroup _contactGroup;
        private ObservableCollection<AddressViewModel> _groupMembers;
        private int _membersCount = 0;

        public ContactGroupViewModel(ContactGroup contactGroup)
        {
            _contactGroup = contactGroup;
        }

        public ContactGroup ContactGroup
        {
            get
            {
                // Lazily creates an empty group so the Id and GroupPicturePath reads elsewhere in
                // this class never see a null group.
                if (_contactGroup == null)
                    _contactGroup = new ContactGroup();
                return _contactGroup;
            }
            set
            {
                // Notification fires only when a different instance is assigned, and only for
                // ContactGroup itself; the derived properties are not re-announced here.
                if (_contactGroup != value)
                {
                    _contactGroup = value;
                    RaisePropertyChanged(()=>ContactGroup);                    
                }
            }
        }

        public ObservableCollection<AddressViewModel> GroupMembers
        {
            get
            {
                // A new collection is built on every get, so each binding read receives a
                // different instance and earlier instances are not updated.
                _groupMembers = new ObservableCollection<AddressViewModel>();

                var groupMembers = QueryManager.GetAddressInContactGroup(ContactGroup.Id);
                var groupMembersViewModels = groupMembers.Select(add => new AddressViewModel(add)).ToList();
                if (groupMembersViewModels != null)
                    foreach (AddressViewModel addressViewModel in groupMembersViewModels)
                    {                    
                        _groupMembers.Add(addressViewModel);
                    }
                // Stores the count so that, once a non-empty group has loaded, MembersCount and
                // MembersVisibility can use it without another query.
                MembersCount = _groupMembers.Count;
                return _groupMembers;
            }
        }

        public string Image1Path
        {
            get
            {
                // Slot one of the four-picture collage falls back to the bundled no-avatar image
                // when there is no first member or that member has no image path. Image2Path to
                // Image4Path apply the same rule to indexes 1 to 3.
                if (GroupMembers != null && GroupMembers.Count > 0 && GroupMembers[0] != null && GroupMembers[0].ImagePath != null)
                    return  GroupMembers[0].ImagePath;
                else
                    return "/WinWELNEFENClient;component/Images/img_contact_no_avatar.png";
            }
        }

        public string Image2Path
        {
            get
            {
                if (GroupMembers != null && GroupMembers.Count > 1 && GroupMembers[1] != null && GroupMembers[1].ImagePath != null)
                    return GroupMembers[1].ImagePath;
                else
                    return "/WinWELNEFENClient;component/Images/img_contact_no_avatar.png";
            }
        }

        public string Image3Path
        {
            get
            {
                if (GroupMembers != null && GroupMembers.Count > 2 && GroupMembers[2] != null && GroupMembers[2].ImagePath != null)
                    return GroupMembers[2].ImagePath;
                else
                    return "/WinWELNEFENClient;component/Images/img_contact_no_avatar.png";
            }
        }

        public string Image4Path
        {
            get
            {
                if (GroupMembers != null && GroupMembers.Count > 3 && GroupMembers[3] != null && GroupMembers[3].ImagePath != null)
                    return GroupMembers[3].ImagePath;
                else
                    return "/WinWELNEFENClient;component/Images/img_contact_no_avatar.png";
            }
        }

        public Visibility ShowGroupPicture
        {
            get
            {
                return !string.IsNullOrEmpty(ContactGroup.GroupPicturePath) ? Visibility.Visible : Visibility.Collapsed; 
            }            
        }

        public Visibility MembersVisibility
        {
            get
            {
                // Example: a group of 3 members gives Collapsed, and a group of 4 or more gives
                // Visible.
                return MembersCount >= 4 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public int MembersCount
        {
            get
            {
                // A stored zero is treated as not yet computed, so for an empty group every read
                // reloads GroupMembers. The setter lets the GroupMembers getter refresh this
                // value.
                if (_membersCount == 0 && GroupMembers != null)
                {
                    _membersCount = GroupMembers.Count;
                }
                return _membersCount;
            }
            set
            {
                _membersCount = value;
            }
        }

        public string GroupMembersNames
        {
            get
            {
                string names = string.Empty;

                // Builds one numbered line per member. For example, two members where only the
                // first has a ContactID above zero give "1).  Ann [ content ]\n2).  Bob", with no
                // newline after the last line. Each GroupMembers[i] read reloads the list.
                for (int i = 0; i < MembersCount; i++)
                {
                    names += (i + 1) + ").  ";

                    if (GroupMembers[i].Address.ContactID > 0)
                        names += GroupMembers[i].Name + " [ " + GroupMembers[i].Address.Content + " ]";
                    else 
                        names += GroupMembers[i].Name;
                    if (i < (MembersCount - 1))
                        names += "\n";
                }

                return names;
            }
        }
    }
}
