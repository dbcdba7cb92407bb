using System;
using System.ComponentModel;
using SQLite;
using WinWELNEFENDataLibrary.DataLayer;

namespace WinWELNEFENDataLibrary.Models
{
    /// <summary>
    /// A conversation, keyed by the ';'-joined MDNs of its members.
    /// </summary>
    public sealed class Conversation : ModelBase
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public string ConversationId { get; set; }

        public DateTime Date { get; set; }

        private int _unReadMessageCount;

        /// <summary>
        /// Raises PropertyChanged, so the conversation list shows the count the sync's events set.
        /// </summary>
        [Column("UnreadMessageCount")]
        public int UnReadMessageCount
        {
            get { return _unReadMessageCount; }
            set
            {
                _unReadMessageCount = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("UnReadMessageCount"));
            }
        }

        public int HighestMessageID { get; set; }

        public bool IsDeleting { get; set; }

        /// <summary>
        /// Count of the stored messages not being deleted; filled by the queries that load the
        /// conversation, not stored.
        /// </summary>
        [Ignore]
        public int MessageCount { get; set; }

        public bool Save()
        {
            return CommandManager.SaveConversation(this);
        }

        public bool Insert()
        {
            return CommandManager.InsertConversation(this);
        }

        public bool Delete()
        {
            return CommandManager.DeleteConversation(this);
        }

        public bool Update()
        {
            return CommandManager.UpdateConversation(this);
        }

        public bool Reload()
        {
            using (var entity = new EntityManager<Conversation>())
            {
                if (!entity.Reload(this))
                {
                    return false;
                }
            }

            MessageCount = QueryManager.GetMessageCount(Id);
            return true;
        }
    }
}
