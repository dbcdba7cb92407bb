/*
 * Presents an Address for display: Name, ImagePath, ContactType and ContentType turn the address
 * content and its linked contact into text and an image path. The linked ContactViewModel is
 * fetched lazily from SharedDataService and cached. Any PropertyChanged on the wrapped Address
 * drops that cache and re-raises notifications, so bindings read fresh values. Equality and
 * hashing both go through the Address hash code, so two view models over addresses with equal
 * hashes count as the same entry.
 */
using System;
using System.ComponentModel;
using System.Linq;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENClient.Utilities;

namespace WinWELNEFENClient.ViewModels
{
    public class AddressViewModel : BaseViewModel
    {
        private Address _address;
        /// <summary>
        /// Cached contact. Null means not loaded yet or invalidated, and the ContactViewModel
        /// getter reloads it on the next read.
        /// </summary>
        private ContactViewModel _contactViewModel;
        /// <summary>
        /// The address must be non-null, because the constructor subscribes to its PropertyChanged
        /// through the Address property.
        /// </summary>
        public AddressViewModel(Address address)
        {
            _address = address;
            // Removing the handler before adding it keeps this handler subscribed at most once.
            Address.PropertyChanged -= new PropertyChangedEventHandler(Address_PropertyChanged);
            Address.PropertyChanged += new PropertyChangedEventHandler(Address_PropertyChanged);
        }

        void Address_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Clearing the cache makes the next ContactViewModel read ask SharedDataService again,
            // so Name and ImagePath see updated contact data.
            _contactViewModel = null;
            // if the db contacts have been updated then we need to refresh the UI
            RaisePropertyChanged(() => ContactViewModel);
            RaisePropertyChanged(() => this.Name);
            RaisePropertyChanged(() => this.Address);
        }
        public string Name
        {
            get
            {
                // Addresses with no linked contact (ContactID 0) never load a contact. They show
                // "Me" when the content matches UserSettings.MDN, a fixed label for the content
                // "5555", or otherwise the raw content.
                if (this.Address.ContactID == 0)
                {
                    if (this.Address.Content == WinWELNEFENDataLibrary.Models.UserSettings.MDN)
                    {
                        return "Me";
                    }
                    else if (Address.Content == "5555")
                    {
                        return "Dalradex Messages";
                    }
                    else
                    {
                        return this.Address.Content;
                    }
                }
                else
                {
                    if (this.Address.Content == WinWELNEFENDataLibrary.Models.UserSettings.MDN)
                    {
                        return "Me";
                    }
                    else if (Address.Content == "5555")
                    {
                        return "Dalradex Messages";
                    }
                    else if (this.ContactViewModel != null && this.ContactViewModel.Contact != null)
                    {
                        // A first name that is empty or whitespace falls back to the raw content.
                        // Otherwise first and last names are joined with one space, so "Ann" and
                        // "Lee" give "Ann Lee".
                        if (string.IsNullOrWhiteSpace(this.ContactViewModel.Contact.FirstName) || string.IsNullOrEmpty(this.ContactViewModel.Contact.FirstName))
                        {
                            return this.Address.Content;
                        }
                        else
                        {
                            return this.ContactViewModel.Contact.FirstName + " " + this.ContactViewModel.Contact.LastName;
                        }
                    }
                    else
                    {
                        // A linked contact that cannot be resolved is logged with the address Id
                        // and shown as an empty name, not as the raw content.
                        WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry("Error : Address.content or Contact is null for " + this.Address.Id + " in Property:Name in addressViewModel."));
                        return string.Empty;
                    }
                }
            }
        }

        public string ImagePath
        {
            get
            {
                // Every condition must hold, including a non-empty PicturePath. Otherwise the
                // default avatar resource URI below is returned.
                if (this.Address != null && this.Address.ContactID != 0 && this.ContactViewModel != null && this.ContactViewModel.Contact != null && !string.IsNullOrEmpty(this.ContactViewModel.Contact.PicturePath))
                {
                    return this.ContactViewModel.Contact.PicturePath;
                }
                return "/WinWELNEFENClient;component/Images/img_contact_no_avatar.png";
            }
        }

        public Address Address
        {
            get { return _address; }
            set
            {
                _address = value;
                RaisePropertyChanged(() => Address);
            }
        }
        public ContactViewModel ContactViewModel
        {
            get
            {
                // A null result from GetContactFor leaves the cache empty, so each later read
                // retries the lookup.
                if (_contactViewModel == null)
                {
                    _contactViewModel = SharedDataService.GetContactFor(this);
                }
                return _contactViewModel;
            }
            set
            {
                _contactViewModel = value;
                RaisePropertyChanged(() => ContactViewModel);
            }
        }

        public string ContactType
        {
            get
            {
                // Any content containing "@" counts as email whatever its ContentType. Otherwise
                // the enum name is wrapped in parentheses, so a value named X gives "(X)".
                if (Address != null && Address.Content != null && Address.Content.Contains("@"))
                {
                    return "(Email)";
                }
                return "(" + Address.ContentType.ToString() + ")";
            }
        }

        public string ContentType
        {
            get
            {
                // Uses the same email test as ContactType, but formats it as a label prefix such
                // as "Email: " or "X: ".
                if (Address != null && Address.Content != null && Address.Content.Contains("@"))
                {
                    return "Email: ";
                }

				return Address.ContentType.ToString() + ": ";
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Two view models are equal when their Address hash codes match, which keeps Equals
        /// consistent with GetHashCode below.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is AddressViewModel))
            {
                return false;
            }

            AddressViewModel addrVM = (AddressViewModel)obj;
            if (Address.GetHashCode().Equals(addrVM.Address.GetHashCode()))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// This object's hash code is its Address's hash code, so this compares the wrapped address
        /// with add by hash.
        /// </summary>
        public bool Comapre(Address add)
        {
            if (this.GetHashCode().Equals(add.GetHashCode()))
            {
                return true;
            }
            return false;
        }
        public override int GetHashCode()
        {
            return Address.GetHashCode();
        }
    }
}
