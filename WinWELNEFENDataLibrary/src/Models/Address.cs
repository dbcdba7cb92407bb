/*
 * Maps a phone number or e-mail address onto a SQLite table, with Id as the auto-incremented
 * AddressId column and Content indexed. Content and ContactID raise PropertyChanged only when the
 * new value differs; Id and ContentType raise nothing. Save, Insert, Delete and Update each pass
 * the instance to the matching CommandManager method and return its result. Reload refreshes the
 * instance through an EntityManager that is disposed when the call ends.
 */
using System.ComponentModel;
using SQLite;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Enums;

namespace WinWELNEFENDataLibrary.Models
{
    /// <summary>
    /// A phone number or e-mail address, linked to a contact by ContactID (0 for none).
    /// </summary>
    public sealed class Address : ModelBase
    {
        private string _content;
        private int _contactID;

        public event PropertyChangedEventHandler PropertyChanged;

        [PrimaryKey, AutoIncrement, Column("AddressId")]
        public int Id { get; set; }

        [Indexed]
        public string Content
        {
            get { return _content; }
            set
            {
                // Uses string equality, so assigning an equal string raises no event.
                if (_content != value)
                {
                    _content = value;
                    RaisePropertyChanged("Content");
                }
            }
        }

        public int ContactID
        {
            get { return _contactID; }
            set
            {
                if (_contactID != value)
                {
                    _contactID = value;
                    RaisePropertyChanged("ContactID");
                }
            }
        }

        public ContentType ContentType { get; set; }

        /// <summary>
        /// Copies the event into a local first, so the delegate that was checked for null is the
        /// same one that gets invoked.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public bool Save()
        {
            return CommandManager.SaveAddress(this);
        }

        public bool Insert()
        {
            return CommandManager.InsertAddress(this);
        }

        public bool Delete()
        {
            return CommandManager.DeleteAddress(this);
        }

        public bool Update()
        {
            return CommandManager.UpdateAddress(this);
        }

        public bool Reload()
        {
            using (var entity = new EntityManager<Address>())
            {
                return entity.Reload(this);
            }
        }
    }
}
