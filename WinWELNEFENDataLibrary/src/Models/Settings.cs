/*
 * Stores one setting as a SQLite row whose primary key is the Key string itself rather than a
 * generated number. Persistence is routed through CommandManager, and Reload goes through a
 * disposable EntityManager.
 */
using System.ComponentModel;
using SQLite;
using WinWELNEFENDataLibrary.DataLayer;

namespace WinWELNEFENDataLibrary.Models
{
    /// <summary>
    /// One stored setting. Key is the primary key, so an update by key replaces the value.
    /// </summary>
    public sealed class Settings : ModelBase
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The caller chooses the Key rather than having it generated, so two instances with the
        /// same Key name the same row.
        /// </summary>
        [PrimaryKey]
        public string Key { get; set; }

        public string Value { get; set; }

        public bool Save()
        {
            return CommandManager.SaveSettings(this);
        }

        public bool Insert()
        {
            return CommandManager.InsertSettings(this);
        }

        public bool Delete()
        {
            return CommandManager.DeleteSettings(this);
        }

        public bool Update()
        {
            return CommandManager.UpdateSettings(this);
        }

        public bool Reload()
        {
            using (var entity = new EntityManager<Settings>())
            {
                return entity.Reload(this);
            }
        }
    }
}
