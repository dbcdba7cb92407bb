/*
 * Maps one delivery-status row onto a SQLite table with an auto-incremented Id and an indexed
 * MessageID. Each row holds the status for one recipient MDN of a sent message. Save, Insert,
 * Delete and Update each pass the instance to the matching CommandManager method and return its
 * result. Reload refreshes the instance from its stored row.
 */
using System.ComponentModel;
using SQLite;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Enums;

namespace WinWELNEFENDataLibrary.Models
{
    /// <summary>
    /// The delivery state of a sent message for one recipient MDN.
    /// </summary>
    public sealed class DeliveryStatus : ModelBase
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// MessageId of the Message row.
        /// </summary>
        [Indexed]
        public int MessageID { get; set; }

        public int MessageUID { get; set; }

        public string WELNEFENMessageId { get; set; }

        public string MDN { get; set; }

        public MessageStatus Status { get; set; }

        public bool Save()
        {
            return CommandManager.SaveDeliveryStatus(this);
        }

        public bool Insert()
        {
            return CommandManager.InsertDeliveryStatus(this);
        }

        public bool Delete()
        {
            return CommandManager.DeleteDeliveryStatus(this);
        }

        public bool Update()
        {
            return CommandManager.UpdateDeliveryStatus(this);
        }

        /// <summary>
        /// The using block disposes the EntityManager even if Reload throws; otherwise Reload's
        /// result is returned unchanged.
        /// </summary>
        public bool Reload()
        {
            using (var entity = new EntityManager<DeliveryStatus>())
            {
                return entity.Reload(this);
            }
        }
    }
}
