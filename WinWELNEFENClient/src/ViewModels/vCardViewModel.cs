/*
 * Presents a vCard attachment as a contact or location card. The card file is parsed into a vCard,
 * and its name, first phone or email, first postal address, second additional property and first
 * photo are exposed as bindable properties. Change events from the parsed card and its collections
 * are forwarded as property-change notifications, so the card view updates as data arrives. When
 * no card could be parsed, each property falls back to an empty string, placeholder text or an
 * image path. The add-contact command copies the card into a new ContactViewModel and hands it to
 * the main view model to save.
 */
using System;
using System.ComponentModel;
using System.IO;
using WinWELNEFENCommon.Parsers.vCard;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.ViewModels
{
    using System.Collections.Specialized;
    using System.Windows.Media.Imaging;
    using System.Windows.Resources;
    using WinWELNEFENCommon.Helpers;
    using WinWELNEFENCommon.Parsers;
    using WinWELNEFENDataLibrary.Enums;
    using WinWELNEFENDataLibrary.Models;

    public class vCardViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// Set only by the MediaItem constructor; ContactPhoto uses its thumbnail when the card has
        /// no photo.
        /// </summary>
        private MediaItem _MediaItem;
        /// <summary>
        /// Stays null when the media type is not a card type or the attachment has no file path,
        /// which is why every getter checks it.
        /// </summary>
        private vCard _vCard;
        private AttachmentViewModel attachmentViewModel = null;
        #endregion

        public vCardViewModel(MediaItem mediaItem)
        {
            this._MediaItem = mediaItem;
            // Only vCard and TTALK media are parsed. Any other type leaves _vCard null, so
            // ContactPhoto shows the item's thumbnail.
            if (mediaItem.MediaType == AttachmentType.TYPE_VCARD || mediaItem.MediaType == AttachmentType.TYPE_TTALK)
            {
                _vCard = new vCard(mediaItem.FilePath);
                // One handler serves all five collections, so an addition to any of them refreshes
                // the same four properties.
                _vCard.Photos.CollectionChanged += Photos_CollectionChanged;
                _vCard.EmailAddresses.CollectionChanged += Photos_CollectionChanged;
                _vCard.Phones.CollectionChanged += Photos_CollectionChanged;
                _vCard.AdditionalProperties.CollectionChanged += Photos_CollectionChanged;
                _vCard.Addresses.CollectionChanged += Photos_CollectionChanged;
                _vCard.PropertyChanged += _vCard_PropertyChanged;
            }
        }

        public vCardViewModel(AttachmentViewModel attvm)
        {
            // An attachment without a file path is reloaded once. If the path is still empty, no
            // card is created and _MediaItem also stays null, so the photo falls back to the blank
            // avatar.
            if (string.IsNullOrEmpty(attvm.Attachment.FilePath))
            {
                attvm.Attachment.Reload();                
            }
            if (!string.IsNullOrEmpty(attvm.Attachment.FilePath))
            {
                _vCard = new vCard(attvm.Attachment.FilePath);
                _vCard.Photos.CollectionChanged += new NotifyCollectionChangedEventHandler(Photos_CollectionChanged);
                _vCard.EmailAddresses.CollectionChanged += new NotifyCollectionChangedEventHandler(Photos_CollectionChanged);
                _vCard.Phones.CollectionChanged += new NotifyCollectionChangedEventHandler(Photos_CollectionChanged);
                _vCard.AdditionalProperties.CollectionChanged += new NotifyCollectionChangedEventHandler(Photos_CollectionChanged);
                _vCard.Addresses.CollectionChanged += new NotifyCollectionChangedEventHandler(Photos_CollectionChanged);
                _vCard.PropertyChanged += new PropertyChangedEventHandler(_vCard_PropertyChanged);
            }
        }

        private void _vCard_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the card refreshes all four derived properties at once,
            // whichever property changed.
            this.RaisePropertyChanged(() => ContactPhone);
            this.RaisePropertyChanged(() => LocationName);
            this.RaisePropertyChanged(() => LocationUrl);
            this.RaisePropertyChanged(() => ContactPhoto);
        }

        void Photos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions refresh the bindings; removals, replacements and resets leave the
            // displayed values unchanged until another change arrives.
            switch (e.Action) 
            {
                case NotifyCollectionChangedAction.Add:
                    this.RaisePropertyChanged(() => ContactPhone);
                    this.RaisePropertyChanged(() => LocationName);
                    this.RaisePropertyChanged(() => LocationUrl);
                    this.RaisePropertyChanged(() => ContactPhoto);
                    break;
                default:
                    break;
            }
        }

        public string ContactName
        {
            get 
            {
                string name = string.Empty;

                if (_vCard != null)
                {
                    // The card's formatted name is returned as given, with no trimming or
                    // fallback.
                    name = _vCard.FormattedName;
                }

                return name;
            }
        }

        /// <summary>
        /// Gets the phone number or the email that should be in the contact card
        /// </summary>
        public string ContactPhone
        {
            get
            {
                string contactPhone = string.Empty;

                if (_vCard == null)
                {
                    return contactPhone;
                }

                // A phone takes priority over an email. The email is shown exactly as stored.
                if (_vCard.Phones.Count > 0)
                {
                    // Example: "(555) 123-4567" is shown as "5551234567".
                    contactPhone = FormatPhone(_vCard.Phones[0].PhoneNumber);
                }
                else if (_vCard.EmailAddresses.Count > 0)
                {
                    contactPhone = _vCard.EmailAddresses[0].Email;
                }

                return contactPhone;
            }
        }

        /// <summary>
        /// Gets the name of the location that should be displayed in the contact card
        /// </summary>
        public string LocationName
        {
            get
            {
                
                if (_vCard == null)
                {
                    return "Location Address";
                }

                if (_vCard.Addresses != null)
                {
                    if (_vCard.Addresses.Count > 0)
                    {
                        // Joins the first address's non-empty parts in the order street, region,
                        // city, country, postal code, prefixing each part after the street with ",
                        // ". For example, street "1 Main St", city "Springfield" and postal code
                        // "12345" give "1 Main St, Springfield, 12345". If every part is empty the
                        // result is null, and if only the street is empty the text starts with ",
                        // ".
                        string add = null;

                        if (!string.IsNullOrEmpty(_vCard.Addresses[0].Street))
                        {
                            add = _vCard.Addresses[0].Street;
                        }

                        if (!string.IsNullOrEmpty(_vCard.Addresses[0].Region))
                        {
                            add = add + ", " + _vCard.Addresses[0].Region;
                        }

                        if (!string.IsNullOrEmpty(_vCard.Addresses[0].City))
                        {
                            add = add + ", " + _vCard.Addresses[0].City;
                        }

                        if (!string.IsNullOrEmpty(_vCard.Addresses[0].Country))
                        {
                            add = add + ", " + _vCard.Addresses[0].Country;
                        }

                        if (!string.IsNullOrEmpty(_vCard.Addresses[0].PostalCode))
                        {
                            add = add + ", " + _vCard.Addresses[0].PostalCode;
                        }

                        return add;
                    }
                    else
                    {
                        return "Location Address";
                    }
                }
                else
                {
                    return "Location Address";
                }
            }
        }

        /// <summary>
        /// Get the URL address that should be displayed as part of location card
        /// </summary>
        public string LocationUrl
        {
            get
            {
                if (_vCard == null)
                {
                    return string.Empty;
                }

                if (_vCard.AdditionalProperties != null)
                {
                    // Reads the second additional property, at index 1, as the URL; with fewer
                    // than two entries the card shows no URL.
                    if (_vCard.AdditionalProperties.Count > 1)
                    {
                        return _vCard.AdditionalProperties[1].Value.ToString();
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the contact photo to display
        /// </summary>
        public object ContactPhoto
        {
            get
            {
                try
                {
                    if (_vCard != null)
                    {
                        if (_vCard.Photos.Count > 0)
                        {
                            // The photo bytes are decoded through a memory stream. The OnLoad
                            // cache option makes EndInit read the whole stream at once, so the
                            // finished image no longer depends on the stream.
                            MemoryStream memStream = new MemoryStream(_vCard.Photos[0].GetBytes());
                            BitmapImage bitMapImage = new BitmapImage();
                            bitMapImage.BeginInit();
                            bitMapImage.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                            bitMapImage.CacheOption = BitmapCacheOption.OnLoad;
                            bitMapImage.UriSource = null;
                            bitMapImage.StreamSource = memStream;
                            bitMapImage.EndInit();
                            return bitMapImage;
                        }
                    }
                    // Without a parsed photo the item's thumbnail path is returned. The property
                    // is typed object because it yields either a BitmapImage or a path string.
                    if (_MediaItem != null)
                        return this._MediaItem.ThumbnailPath;
                    else if (attachmentViewModel != null)
                        return this.attachmentViewModel.Attachment.ThumbnailPath;
                    else
                        return "/Images/avatar_blank.png";
                }
                catch (Exception e)
                {
                    // Any failure while decoding the photo is logged and replaced by the no-image
                    // path, so the binding still receives a value.
                    Logger.Log(new LogEntry(string.Format("Unable to show contact image in MSB\n{0}", e.ToString())));
                    return "/Images/NoImage.png";
                }
            }
        }

        private DelegateCommand _AddContactCommand;
        public DelegateCommand AddContactCommand
        {
            get 
            {
                if (_AddContactCommand == null)
                {
                    // Created on first read and always executable.
                    _AddContactCommand = new DelegateCommand(OnAddContact, () => { return true; });
                }
                return _AddContactCommand;
            }
            set { _AddContactCommand = value; }
        }

        private string FormatPhone(string phone)
        {
            // Strips dashes, parentheses and spaces only; any other characters, such as dots or a
            // leading plus, are kept.
            return phone.Replace("-", string.Empty).Replace("(", string.Empty).Replace(")", string.Empty).Replace(" ", string.Empty);
        }

        /// <summary>
        /// Offers the card to the new-contact screen, as the gallery's Add Contact does: name, photo,
        /// and the phone (else the email) that ContactPhone shows.
        /// </summary>
        private void OnAddContact()
        {
            try
            {
                ContactViewModel contactVM = new ContactViewModel(new Contact());
                contactVM.FirstName = ContactName;
                if (_vCard != null && _vCard.Photos.Count > 0)
                {
                    // The photo is written under the user's application-data folder with a name
                    // built from the current time, and that full path becomes the new contact's
                    // picture.
                    string fileName = string.Format("Contact_{0}.jpg", System.DateTime.Now.ToString("MMddyyy_HHmmss"));
                    string appFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Dalradex\\WinWELNEFENClient\\ContactImages");
                    File.WriteAllBytes(System.IO.Path.Combine(appFolder, fileName), _vCard.Photos[0].GetBytes());
                    contactVM.SelectedPicturePath = System.IO.Path.Combine(appFolder, fileName);
                }
                // Uses the same phone-else-email choice as ContactPhone, including the phone
                // formatting.
                contactVM.AddressContent = ContactPhone;
                // The message only informs the user; the contact is still passed to SaveToContact
                // afterwards.
                if (string.IsNullOrWhiteSpace(contactVM.AddressContent))
                    System.Windows.Forms.MessageBox.Show("The selected Vcard is invalid. Doesn't contain any phone number or email.", "Message+");
                WinWELNEFENClient.Utilities.SharedDataService.GetWELNEFENMainViewModel().SaveToContact(contactVM);
            }
            catch (Exception ex)
            {
                // Any failure, such as an error writing the photo file, is logged by its message
                // only, and the remaining steps, including the save, are skipped.
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }
    }
}
