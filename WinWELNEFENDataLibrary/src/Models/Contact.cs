using System.ComponentModel;
using SQLite;
using WinWELNEFENDataLibrary.DataLayer;

namespace WinWELNEFENDataLibrary.Models
{
    /// <summary>
    /// A contact; its numbers and e-mails are Address rows with this ContactID.
    /// </summary>
    public sealed class Contact : ModelBase
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [PrimaryKey, AutoIncrement, Column("ContactId")]
        public int Id { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string PicturePath { get; set; }

        public bool IsNativeContact { get; set; }

        /// <summary>
        /// The contact's id in the web address book; empty or "0" until it is uploaded there.
        /// </summary>
        public string WebContactId { get; set; }

        public bool Save()
        {
            return CommandManager.SaveContact(this);
        }

        public bool Insert()
        {
            return CommandManager.InsertContact(this);
        }

        public bool Delete()
        {
            return CommandManager.DeleteContact(this);
        }

        public bool Update()
        {
            return CommandManager.UpdateContact(this);
        }

        public bool Reload()
        {
            using (var entity = new EntityManager<Contact>())
            {
                return entity.Reload(this);
            }
        }

        /// <summary>
        /// The contact's name, as ContactViewModel.FullName gives it; the contacts window's search
        /// falls back to it.
        /// </summary>
        public override string ToString()
        {
            return FirstName + " " + LastName;
        }
    }
}
