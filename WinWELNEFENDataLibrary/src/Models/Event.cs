/*
 * Records a pending action on one message as a SQLite row with an auto-incremented EventId.
 * RetryCount, LastRetryTime, ErrorType and ErrorCode are kept for attempts the server has not yet
 * completed. Persistence goes through CommandManager, and Reload refreshes the instance through a
 * disposable EntityManager.
 */
using System;
using System.ComponentModel;
using SQLite;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Enums;

namespace WinWELNEFENDataLibrary.Models
{
    /// <summary>
    /// A pending action on a message (send, delete, mark read) kept until the server has done it.
    /// </summary>
    public sealed class Event : ModelBase
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A parameterless constructor lets sqlite-net's generic queries, which require new(),
        /// create instances.
        /// </summary>
        public Event()
        {
        }

        /// <summary>
        /// Sets only MessageId; Action, Priority, RetryCount and the rest keep their defaults until
        /// assigned.
        /// </summary>
        public Event(int messageId)
        {
            MessageId = messageId;
        }

        [PrimaryKey, AutoIncrement, Column("EventId")]
        public int Id { get; set; }

        public int MessageId { get; set; }

        public string ConversationId { get; set; }

        public EventAction Action { get; set; }

        public int Priority { get; set; }

        public int RetryCount { get; set; }

        public string ErrorType { get; set; }

        public string ErrorCode { get; set; }

        public DateTime LastRetryTime { get; set; }

        public bool Save()
        {
            return CommandManager.SaveEvent(this);
        }

        public bool Insert()
        {
            return CommandManager.InsertEvent(this);
        }

        public bool Delete()
        {
            return CommandManager.DeleteEvent(this);
        }

        public bool Update()
        {
            return CommandManager.UpdateEvent(this);
        }

        public bool Reload()
        {
            using (var entity = new EntityManager<Event>())
            {
                return entity.Reload(this);
            }
        }
    }
}
