/*
 * Maps one text or picture message onto a SQLite table, with an auto-incremented MessageId and
 * indexes on WELNEFENMessageId, UID and LocalConversationId. Only Status raises PropertyChanged,
 * and only when its value changes. IsSentMessage is computed from StorageLocation and marked
 * Ignore, so it has no column. Save, Insert, Delete and Update each pass the instance to the
 * matching CommandManager method and return its result. Reload refreshes the instance through an
 * EntityManager disposed when the call returns.
 */
using System;
using System.ComponentModel;
using SQLite;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Enums;

namespace WinWELNEFENDataLibrary.Models
{
    /// <summary>
    /// One text or picture message. Columns whose names differ from the properties carry the names
    /// the SQL in CommandManager uses.
    /// </summary>
    public sealed class Message : ModelBase
    {
        /// <summary>
        /// Backing field for Status, kept so the setter can compare the old and new values before
        /// raising.
        /// </summary>
        private MessageStatus _status;

        public event PropertyChangedEventHandler PropertyChanged;

        [PrimaryKey, AutoIncrement, Column("MessageId")]
        public int Id { get; set; }

        [Indexed]
        public string WELNEFENMessageId { get; set; }

        [Indexed]
        public int UID { get; set; }

        /// <summary>
        /// The ';'-joined MDNs that key the conversation.
        /// </summary>
        public string ConversationId { get; set; }

        /// <summary>
        /// Id of the local Conversation row.
        /// </summary>
        [Indexed]
        public int LocalConversationId { get; set; }

        public MessageStatus Status
        {
            get { return _status; }
            set
            {
                // Assigning the current status again raises nothing, so bound views refresh only
                // on a real change.
                if (_status != value)
                {
                    _status = value;
                    RaisePropertyChanged("Status");
                }
            }
        }

        public MessageType Type { get; set; }

        public bool IsRead { get; set; }

        public bool IsLocked { get; set; }

        public bool IsDeleting { get; set; }

        public MessageContentEncoding ContentEncoding { get; set; }

        public MessageSource Source { get; set; }

        public AttachmentType MMSType { get; set; }

        [Column("DateTime")]
        public DateTime Date { get; set; }

        public DateTime DeletedDate { get; set; }

        public int Size { get; set; }

        public string Subject { get; set; }

        public MessagePriority Priority { get; set; }

        [Column("MessageBox")]
        public MessageStorageLocation StorageLocation { get; set; }

        public string Body { get; set; }

        public string FailureCause { get; set; }

        public string ErrorCode { get; set; }

        [Column("SubjectContentCharSet")]
        public string SubjectContent { get; set; }

        [Column("ReadReportRequested")]
        public bool IsReadReportRequested { get; set; }

        public string LinkPreviewPath { get; set; }

        /// <summary>
        /// AddressId of the sender, resolved from SenderMDN when the message is stored.
        /// </summary>
        [Column("Sender")]
        public int SenderId { get; set; }

        public string SenderMDN { get; set; }

        /// <summary>
        /// Messages kept in the sent or outgoing box are the user's own.
        /// </summary>
        [Ignore]
        public bool IsSentMessage
        {
            // For example, a message in SentItem or OutBox gives true, and any other storage
            // location gives false. Since the value is computed on each read, changing
            // StorageLocation changes it at once, but no PropertyChanged is raised for it.
            get { return StorageLocation == MessageStorageLocation.SentItem || StorageLocation == MessageStorageLocation.OutBox; }
        }

        /// <summary>
        /// Private, so Status is the only property that notifies. The local copy keeps the null
        /// check and the call on the same delegate.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public bool Save()
        {
            return CommandManager.SaveMessage(this);
        }

        public bool Insert()
        {
            return CommandManager.InsertMessage(this);
        }

        public bool Delete()
        {
            return CommandManager.DeleteMessage(this);
        }

        public bool Update()
        {
            return CommandManager.UpdateMessage(this);
        }

        /// <summary>
        /// The EntityManager is disposed when the using block ends, including when Reload throws.
        /// </summary>
        public bool Reload()
        {
            using (var entity = new EntityManager<Message>())
            {
                return entity.Reload(this);
            }
        }
    }
}
