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

        [Column("UnreadMessageCount")]
        public int UnReadMessageCount { get; set; }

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
