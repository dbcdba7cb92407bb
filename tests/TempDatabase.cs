using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using VzMessagingClientLib;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENDataLibrary.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinWELNEFEN.Tests
{
    /// <summary>
    /// Points DBManager at a new database file in a temporary folder, created by the program's own
    /// CreateSchema, and removes it afterwards.
    /// </summary>
    public abstract class TempDatabase : IDisposable
    {
        private static readonly FieldInfo DbPathField = typeof(DBManager).GetField("DBPath", BindingFlags.Static | BindingFlags.NonPublic);
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "welnefen-tests-" + Guid.NewGuid().ToString("N"));

        protected TempDatabase(bool createSchema = true)
        {
            DbPathField.SetValue(null, Path.Combine(_folder, "Data", "Dalradex.dat"));
            if (createSchema)
            {
                DBManager.CreateSchema();
            }
        }

        /// <summary>
        /// Stores an outgoing message as SenMessageHelper does and sends its event; the second send
        /// finds it sent and sends nothing.
        /// </summary>
        protected static Message Send(StandInServer server, string from, string to, string body, Attachment attachment = null)
        {
            var message = new Message { Body = body, Date = DateTime.Now, SenderMDN = from, ConversationId = to, StorageLocation = MessageStorageLocation.OutBox, Status = MessageStatus.Sending };
            int eventId = CommandManager.InsertMessageWithAttachment(message, attachment, new List<DeliveryStatus> { new DeliveryStatus { MDN = to, Status = MessageStatus.ToBeDelivered } }, to);
            Assert.Equal(SyncManager.CMD_SUCCESS, server.Manager(from).SendMessage(eventId));
            Assert.Equal(SyncManager.CMD_SUCCESS, server.Manager(from).SendMessage(eventId));
            return QueryManager.GetMessageById(message.Id);
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// Another device's database. DBManager has one path at a time, so this one is in use from its
    /// creation on.
    /// </summary>
    internal sealed class OtherDatabase : TempDatabase
    {
    }
}
