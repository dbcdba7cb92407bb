/*
 * Maps a named contact group onto a SQLite table keyed by the auto-incremented ContactGroupId
 * column, with persistence delegated to CommandManager and Reload going through a disposable
 * EntityManager.
 */
using System.ComponentModel;
using SQLite;
using WinWELNEFENDataLibrary.DataLayer;

namespace WinWELNEFENDataLibrary.Models
{
    /// <summary>
    /// A named group of addresses; members are ContactGroup_Address rows.
    /// </summary>
    public sealed class ContactGroup : ModelBase
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [PrimaryKey, AutoIncrement, Column("ContactGroupId")]
        public int Id { get; set; }

        public string Name { get; set; }

        public string GroupPicturePath { get; set; }

        public bool Save()
        {
            // Chooses by Id. A new group still holds the default 0 and goes to SaveContactGroup,
            // while an Id of 1 or more goes to UpdateContactGroup.
            return Id > 0 ? CommandManager.UpdateContactGroup(this) : CommandManager.SaveContactGroup(this);
        }

        public bool Insert()
        {
            // Calls SaveContactGroup whatever the Id is.
            return CommandManager.SaveContactGroup(this);
        }

        public bool Delete()
        {
            return CommandManager.DeleteContactGroup(this);
        }

        public bool Update()
        {
            return CommandManager.UpdateContactGroup(this);
        }

        public bool Reload()
        {
            using (var entity = new EntityManager<ContactGroup>())
            {
                return entity.Reload(this);
            }
        }
    }
}
