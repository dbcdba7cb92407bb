using System.ComponentModel;
using SQLite;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Enums;

namespace WinWELNEFENDataLibrary.Models
{
    /// <summary>
    /// A file attached to a message, kept on disk at FilePath.
    /// </summary>
    public sealed class Attachment : ModelBase
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [PrimaryKey, AutoIncrement, Column("AttachmentId")]
        public int Id { get; set; }

        /// <summary>
        /// MessageId of the owning Message row.
        /// </summary>
        [Indexed]
        public int MessageID { get; set; }

        public int MessageUID { get; set; }

        /// <summary>
        /// The part's id on the server, unique within its message.
        /// </summary>
        public string ServerAttachmentID { get; set; }

        public int SequenceNumber { get; set; }

        public AttachmentType MIMEType { get; set; }

        public string MIMEDescription { get; set; }

        public string MIMEId { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public string ThumbnailPath { get; set; }

        public bool Save()
        {
            return CommandManager.SaveAttachment(this);
        }

        public bool Insert()
        {
            return CommandManager.InsertAttachment(this);
        }

        public bool Delete()
        {
            return CommandManager.DeleteAttachment(this);
        }

        public bool Update()
        {
            return CommandManager.UpdateAttachment(this);
        }

        public bool Reload()
        {
            using (var entity = new EntityManager<Attachment>())
            {
                return entity.Reload(this);
            }
        }
    }
}
