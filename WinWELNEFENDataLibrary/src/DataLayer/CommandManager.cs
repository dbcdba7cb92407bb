/*
 * Writes to a local SQLite message store: addresses, attachments, contacts and contact groups,
 * conversations, events, messages, settings, sync state and delivery statuses, plus saving link
 * previews fetched from the web. Most public methods check their input, open an EntityManager for
 * the row type in a using block, and then run an entity Insert/Update/Delete or a hand-built SQL
 * statement with positional ? parameters. They log any exception and report success as a bool
 * instead of throwing. Save methods choose between insert and update by finding an existing row
 * through QueryManager or a local existence check, and copy its key onto the caller's object,
 * which is changed in place. Partial update builders write optional columns only when the object
 * holds a value, and run only once a WHERE clause exists. Multi-table deletes share one
 * transaction on one manager, and private overloads accept a caller's manager so that
 * BatchSaveEvents and DeleteMessage can keep related writes in one transaction.
 */
namespace WinWELNEFENDataLibrary.DataLayer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.IO;

    using SQLite;

    using WinWELNEFENCommon;
    using WinWELNEFENCommon.Utilities;

    using WinWELNEFENDataLibrary.Enums;
    using WinWELNEFENDataLibrary.Models;

    /// <summary>
    /// Manager class for sql commands
    /// </summary>
    public sealed class CommandManager
    {
        #region Address

        /// <summary>
        /// Insert Address
        /// </summary>
        /// <param name="address">Address</param>
        /// <returns>Boolean</returns>
        public static bool InsertAddress(Address address)
        {
            // A null address is rejected before any database work, and the method returns false
            // for it.
            if (address == null)
            {
                return false;
            }

            // Only a null or empty Content is rejected here. IsNullOrEmpty is false for a value
            // such as three spaces, so the combined test lets whitespace-only Content through to
            // the insert. UpdateAddress uses the same test.
            if (string.IsNullOrEmpty(address.Content) && string.IsNullOrWhiteSpace(address.Content))
            {
                return false;
            }

            // Success means only that Insert did not throw. The manager is disposed inside the
            // try, so an exception raised while disposing it also leaves the result false.
            var recordInserted = false;

            try
            {
                using (var addressEntity = new EntityManager<Address>(EntityManager<Address>.ConnectionBehavior.KeepOpen))
                {
                    addressEntity.Insert(address);
                }

                recordInserted = true;
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed. Callers learn of them only through the false
                // return value.
                Logger.Log(new LogEntry(e.Message + e.StackTrace));
            }

            return recordInserted;
        }

        /// <summary>
        /// Save Address
        /// </summary>
        /// <param name="address">Address</param>
        /// <returns>boolean</returns>
        public static bool SaveAddress(Address address)
        {
            if (address == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(address.Content) && string.IsNullOrWhiteSpace(address.Content))
            {
                return false;
            }

            var recordSaved = false;

            // A positive Id is trusted as the row key and goes straight to UpdateAddress, with no
            // lookup by content.
            if (address.Id > 0)
            {
                recordSaved = UpdateAddress(address);
            }
            else
            {
                // Without an Id, Content serves as a natural key. If a row already has the same
                // Content, its Id is reused, so saving the same number twice updates one row
                // instead of adding a second. Whitespace-only Content skips both paths and returns
                // false.
                if (!string.IsNullOrWhiteSpace(address.Content))
                {
                    var tempAddress = QueryManager.GetAddressByContent(address.Content);

                    if (tempAddress != null)
                    {
                        // The caller's object is changed in place, so address.Id holds the matched
                        // row's key after the call, whatever the update then returns.
                        address.Id = tempAddress.Id;

                        recordSaved = UpdateAddress(address);
                    }
                    else
                    {
                        // Callers such as InsertMessage and SaveAddressesForNewConversation read
                        // address.Id right after a true result, to link or reference the newly
                        // stored row.
                        recordSaved = InsertAddress(address);
                    }
                }
            }
          
            return recordSaved;
        }

        /// <summary>
        /// Updates an Address
        /// </summary>
        /// <param name="address">Address</param>
        /// <returns>Boolean value</returns>
        public static bool UpdateAddress(Address address)
        {
            if (address == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(address.Content) && string.IsNullOrWhiteSpace(address.Content))
            {
                return false;
            }

            // hasCondition records whether a WHERE clause was appended. Without one the statement
            // would rewrite every Address row, so in that case it is not executed.
            var recordUpdated = false;
            var hasCondition = false;
            var parameters = new List<object>();
            var queryBuilder = new StringBuilder();

            // All three columns are written unconditionally, so whatever Content, ContactID and
            // ContentType hold overwrites the stored values. Binding is positional: each
            // placeholder appended here is followed by its parameters.Add, and the two must stay
            // in step. For Id 7 the text becomes UPDATE [Address] SET [Content]=? , [ContactID]=?
            // , [ContentType]=? WHERE AddressId=? with four values, the Id last.
            queryBuilder.Append("UPDATE [Address]");
            queryBuilder.Append(" SET ");
            queryBuilder.Append(" [Content]=? ");
            parameters.Add(Convert.ToString(address.Content));

            queryBuilder.Append(",");
            queryBuilder.Append(" [ContactID]=? ");
            parameters.Add(address.ContactID);

            queryBuilder.Append(",");
            queryBuilder.Append(" [ContentType]=? ");
            parameters.Add(address.ContentType);

            if (address.Id > 0)
            {
                queryBuilder.Append(" WHERE AddressId=? ");
                parameters.Add(address.Id);
                hasCondition = true;
            }

            var settingQuery = queryBuilder.ToString();

            // Both the WHERE text test and hasCondition must hold. An Address with Id 0 or below
            // therefore returns false without touching the database.
            if (!string.IsNullOrWhiteSpace(settingQuery) && settingQuery.Contains("WHERE"))
            {
                if (hasCondition)
                {
                    try
                    {
                        using (var taskEntity = new EntityManager<Address>(EntityManager<Address>.ConnectionBehavior.KeepOpen))
                        {
                            // Success is reported whenever the statement runs without an
                            // exception, even if no row has that AddressId, because the
                            // affected-row count is not read.
                            taskEntity.ExecuteNonQuery(settingQuery, parameters.ToArray());
                        }

                        recordUpdated = true;
                    }
                    catch (Exception exception)
                    {
                        Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
                    }
                }
            }

            return recordUpdated;
        }

        /// <summary>
        /// Deletes a Address
        /// </summary>
        /// <param name="address">Address</param>
        /// <returns>Boolean value</returns>
        public static bool DeleteAddress(Address address)
        {
            if (address == null)
            {
                return false;
            }

            // A positive Id is required because both the entity delete and the link cleanup key on
            // it.
            if (address.Id <= 0)
            {
                return false;
            }

            var recordDeleted = false;

            try
            {
                using (var entity = new EntityManager<Address>(EntityManager<Address>.ConnectionBehavior.KeepOpen))
                {
                    // The address row and its Conversation_Address link rows are removed in one
                    // transaction on the same manager. The commit comes after both statements, so
                    // the two changes are applied together.
                    entity.BeginTransaction();
                    entity.Delete(address);
                    entity.ExecuteNonQuery("DELETE FROM [Conversation_Address] where [AddressId]=?", address.Id);
                    entity.CommitTransaction();
                }

                recordDeleted = true;
            }
            catch (Exception e)
            {
                Logger.Log(new LogEntry(e.Message + e.StackTrace));
            }

            return recordDeleted;
        }

        #endregion

        #region Attachment

        /// <summary>
        /// Save Attchment
        /// </summary>
        /// <param name="attachment">Attachment</param>
        /// <returns>Boolean value</returns>
        public static bool SaveAttachment(Attachment attachment)
        {
            if (attachment == null)
            {
                return false;
            }
            var recordSaved = false;

            // Saving a Maps attachment reclassifies the message's existing Image attachments,
            // matched by MessageUID, as MapsImage. Each one is written back through
            // UpdateAttachment, and that result is not checked or folded into the return value.
            if (attachment.MIMEType == AttachmentType.Maps)
            {
                List<Attachment> attachmentList=QueryManager.GetAttachmentByMessageUId(attachment.MessageUID);

                if (attachmentList != null && attachmentList.Count > 0)
                {
                    foreach (Attachment attach in attachmentList)
                    {
                        if (attach.MIMEType == AttachmentType.Image)
                        {
                            attach.MIMEType = AttachmentType.MapsImage;

                            UpdateAttachment(attach);
                        }
                    }
                }
            }

            // The row identity is resolved in this order: an existing row with the same
            // ServerAttachmentID and MessageUID, then the caller's own Id, then an existing row
            // with the same FileName, then a positive SequenceNumber, and only after that a plain
            // insert. The first rule that matches decides between UpdateAttachment and
            // InsertAttachment.
            var existingAttachment = QueryManager.GetAttachmentByServerAttachmentID(attachment.ServerAttachmentID, attachment.MessageUID);

            if (existingAttachment != null)
            {
                // Copying the found key onto the incoming object makes UpdateAttachment target
                // that row by AttachmentId. UpdateAttachment refuses Link attachments, so saving a
                // Link whose server id and UID already exist returns false.
                attachment.Id = existingAttachment.Id;
                recordSaved = UpdateAttachment(attachment);
            }
            else 
            {
                if (attachment.Id > 0)
                {
                    recordSaved = UpdateAttachment(attachment);
                }
                else if (!string.IsNullOrWhiteSpace(attachment.FileName))
                {
                    // FileName acts as a secondary natural key. A result of 0 means no matching
                    // row or a failed lookup, and both cases lead to an insert.
                    var existingFileId = IsFileNameExisits(attachment.FileName);

                    if (existingFileId > 0)
                    {
                        attachment.Id = existingFileId;
                        recordSaved = UpdateAttachment(attachment);
                    }
                    else
                    {
                        recordSaved = InsertAttachment(attachment);
                    }
                }
                else if (attachment.SequenceNumber > 0)
                {
                    // With a SequenceNumber and no Id, UpdateAttachment keys the statement on
                    // WHERE SequenceNumber=?. That matches every attachment row sharing that
                    // number, not only one.
                    recordSaved = UpdateAttachment(attachment);
                }
                else
                {
                    recordSaved = InsertAttachment(attachment);
                }
            }

            return recordSaved;
        }

        /// <summary>
        /// Check whether FileName Exists
        /// </summary>
        /// <param name="fileName">File Name</param>
        /// <returns>int value</returns>
        public static int IsFileNameExisits(string fileName)
        {
            // Returns the AttachmentId of the row whose FileName equals the argument. It returns 0
            // for a blank name, no match or a logged exception, and callers treat any positive
            // value as the row to update.
            int attachmentId = 0;

            if (string.IsNullOrEmpty(fileName) || string.IsNullOrWhiteSpace(fileName))
            {
                return 0;
            }

            try
            {
                using (var entity = new EntityManager<Attachment>(EntityManager<Attachment>.ConnectionBehavior.KeepOpen))
                {
                    var data = entity.GetOne(x => x.FileName == fileName);

                    if (data != null)
                    {
                        attachmentId = data.Id;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return attachmentId;
        }
		
		 /// <summary>
        /// Inserts a attachment
        /// </summary>
        /// <param name="attachment">Attachment</param>
        /// <returns>boolean</returns>
        public static bool InsertAttachment(Attachment attachment)
        {
            // A row is written only with a non-blank FileName and, after resolution, a positive
            // MessageID. Anything else returns false before any database work.
            var recordInserted = false;

            if (attachment == null)
            {
                return recordInserted;
            }

            if (string.IsNullOrWhiteSpace(attachment.FileName))
            {
                return recordInserted;
            }

            // When only the message UID is known, the local MessageID is resolved through
            // QueryManager. A lookup result of 0 or less leaves MessageID unchanged, and the check
            // below then rejects the attachment. Example: MessageID 0 with MessageUID 812 becomes
            // MessageID 37 if that UID maps to local message 37.
            if (attachment.MessageID <= 0 && attachment.MessageUID > 0)
            {
                var messageId = QueryManager.GetMessageIdFromUID(attachment.MessageUID);

                if (messageId > 0)
                {
                    attachment.MessageID = messageId;
                }
            }

            if (attachment.MessageID <= 0)
            {
                return recordInserted;
            }

            try
            {

                // Blank optional text columns are normalised to empty strings before the insert.
                // The caller's object is modified in place, so it carries these values afterwards.
                if (string.IsNullOrWhiteSpace(attachment.MIMEDescription))
                {
                    attachment.MIMEDescription = "";
                }

                if (string.IsNullOrWhiteSpace(attachment.MIMEId))
                {
                    attachment.MIMEId = "";
                }

                if (string.IsNullOrWhiteSpace(attachment.FilePath))
                {
                    attachment.FilePath = "";
                }
                else
                {
                    // FileName is lower-cased only when a FilePath is present. UpdateAttachment
                    // instead lower-cases FilePath and leaves FileName as given, so the two paths
                    // store casing differently.
                    attachment.FileName = attachment.FileName.ToLower();
                }

                if (string.IsNullOrWhiteSpace(attachment.ThumbnailPath))
                {
                    attachment.ThumbnailPath = "";
                }

                using (var attachmentEntity = new EntityManager<Attachment>(EntityManager<Attachment>.ConnectionBehavior.KeepOpen))
                {
                    // A fresh manager is opened and disposed for this single insert. Success means
                    // only that Insert did not throw.
                    attachmentEntity.Insert(attachment);
                }

                recordInserted = true;
            }
            catch (Exception e)
            {
                Logger.Log(new LogEntry(e.Message + e.StackTrace));
            }

            return recordInserted;
        }

        /// <summary>
        /// Inserts a attachment
        /// </summary>
        /// <param name="attachment">Attachment</param>
        /// <returns>boolean</returns>
        private static bool InsertAttachment(Attachment attachment, EntityManager<Attachment> entity)
        {
            // This overload repeats the public overload's validation, MessageID resolution and
            // normalisation, but writes through the caller's EntityManager. The row therefore
            // joins whatever transaction that manager holds, and the caller keeps ownership of it.
            var recordInserted = false;

            if (attachment == null)
            {
                return recordInserted;
            }

            if (string.IsNullOrWhiteSpace(attachment.FileName))
            {
                return recordInserted;
            }

            if (attachment.MessageID <= 0 && attachment.MessageUID > 0)
            {
                var messageId = QueryManager.GetMessageIdFromUID(attachment.MessageUID);

                if (messageId > 0)
                {
                    attachment.MessageID = messageId;
                }
            }

            if (attachment.MessageID <= 0)
            {
                return recordInserted;
            }

            try
            {

                if (string.IsNullOrWhiteSpace(attachment.MIMEDescription))
                {
                    attachment.MIMEDescription = "";
                }

                if (string.IsNullOrWhiteSpace(attachment.MIMEId))
                {
                    attachment.MIMEId = "";
                }

                if (string.IsNullOrWhiteSpace(attachment.FilePath))
                {
                    attachment.FilePath = "";
                }
                else
                {
                    attachment.FileName = attachment.FileName.ToLower();
                }

                if (string.IsNullOrWhiteSpace(attachment.ThumbnailPath))
                {
                    attachment.ThumbnailPath = "";
                }

                // There is no using block here, because disposing the borrowed manager would close
                // it while its owner may still need it.
                entity.Insert(attachment);

                recordInserted = true;
            }
            catch (Exception e)
            {
                Logger.Log(new LogEntry(e.Message + e.StackTrace));
            }

            return recordInserted;
        }

        /// <summary>
        /// Updates a Attachment
        /// </summary>
        /// <param name="attachment">Attachment object</param>
        /// <returns>Boolean value</returns>
        public static bool UpdateAttachment(Attachment attachment)
        {
            bool recordUpdated = false;
            if (attachment == null)
            {
                return recordUpdated;
            }

            // Link attachments are not updated by this method. The call returns false for them
            // whatever key they carry, so link rows keep the values from their first insert.
            if (attachment.MIMEType == AttachmentType.Link)
            {
                return recordUpdated;
            }

            var hasCondition = false;
            var parameters = new List<object>();
            var queryBuilder = new StringBuilder();

            queryBuilder.Append("UPDATE [Attachment]");
            queryBuilder.Append(" SET ");
            // SequenceNumber is always written, even when 0. An update from an object without a
            // sequence number therefore sets the stored column to 0.
            queryBuilder.Append(" [SequenceNumber]=?");
            parameters.Add(attachment.SequenceNumber);

            // The enum is cast to int both for the test and for the stored value. A negative value
            // leaves MIMEType unchanged in the row.
            if ((int)attachment.MIMEType >= 0)
            {
                queryBuilder.Append(",");
                queryBuilder.Append(" [MIMEType]=? ");
                parameters.Add((int)attachment.MIMEType);
            }

            // The optional text columns below are overwritten only when the object carries a
            // non-blank value. This method therefore cannot clear a stored description, MIME id,
            // file name, path or thumbnail back to empty.
            if (!string.IsNullOrWhiteSpace(attachment.MIMEDescription))
            {
                queryBuilder.Append(",");
                queryBuilder.Append(" [MIMEDescription]=? ");
                parameters.Add(attachment.MIMEDescription);
            }

            if (!string.IsNullOrWhiteSpace(attachment.MIMEId))
            {
                queryBuilder.Append(",");
                queryBuilder.Append(" [MIMEID]=? ");
                parameters.Add(attachment.MIMEId);
            }

            if (!string.IsNullOrWhiteSpace(attachment.FileName))
            {
                queryBuilder.Append(",");
                queryBuilder.Append(" [FileName]=? ");
                parameters.Add(attachment.FileName);
            }

            if (!string.IsNullOrWhiteSpace(attachment.FilePath))
            {
                queryBuilder.Append(",");
                queryBuilder.Append(" [FilePath]=? ");
                // FilePath is stored lower-cased on update, while InsertAttachment leaves FilePath
                // as given and lower-cases FileName.
                parameters.Add(attachment.FilePath.ToLower());
            }

            if (!string.IsNullOrWhiteSpace(attachment.ThumbnailPath))
            {
                queryBuilder.Append(",");
                queryBuilder.Append(" [ThumbnailPath]=? ");
                parameters.Add(attachment.ThumbnailPath);
            }

            // The key is chosen by precedence: AttachmentId, then SequenceNumber, then FileName.
            // Example: Id 0, SequenceNumber 3 and FileName a.jpg produce WHERE SequenceNumber=?
            // with a second 3 appended after the SET values. With no usable key, hasCondition
            // stays false and nothing runs.
            if (attachment.Id > 0)
            {
                queryBuilder.Append(" WHERE AttachmentId=? ");
                parameters.Add(attachment.Id);
                hasCondition = true;
            }
            else if (attachment.SequenceNumber > 0)
            {
                queryBuilder.Append(" WHERE SequenceNumber=? ");
                parameters.Add(attachment.SequenceNumber);
                hasCondition = true;
            }
            else if (!string.IsNullOrWhiteSpace(attachment.FileName))
            {
                queryBuilder.Append(" WHERE FileName=? ");
                parameters.Add(attachment.FileName);
                hasCondition = true;
            }

            var query = queryBuilder.ToString();
            // The built text is never empty at this point, so hasCondition alone decides whether
            // the statement executes.
            if (!string.IsNullOrEmpty(query) && !string.IsNullOrWhiteSpace(query))
            {
                if (hasCondition)
                {
                    try
                    {
                        using (var entity = new EntityManager<Attachment>(EntityManager<Attachment>.ConnectionBehavior.KeepOpen))
                        {
                            entity.ExecuteNonQuery(query, parameters.ToArray());
                        }

                        recordUpdated = true;
                    }
                    catch (Exception e)
                    {
                        Logger.Log(new LogEntry(e.Message + e.StackTrace));
                    }
                }

            }

            return recordUpdated;
        }

        /// <summary>
        /// Deletes a Attachment
        /// </summary>
        /// <param name="attachment">Attachment</param>
        /// <returns>Boolean value</returns>
        public static bool DeleteAttachment(Attachment attachment)
        {
            var recordDeleted = false;
            if (attachment == null)
            {
                return recordDeleted;
            }

            // A positive Id is required. The row is removed through the entity's Delete, and its
            // file and thumbnail are then removed from disk.
            if (attachment.Id <= 0)
            {
                return recordDeleted;
            }

            try
            {
                using (var entity = new EntityManager<Attachment>(EntityManager<Attachment>.ConnectionBehavior.KeepOpen))
                {
                    // The database row goes first and the files follow only after Delete returns.
                    // A failed row deletion throws before DeleteAttachmentFiles is reached, which
                    // leaves the files in place.
                    entity.Delete(attachment);
                    recordDeleted = true;

                    //delete at the end after database entry delete
                    DeleteAttachmentFiles(attachment);
                }

                recordDeleted = true;
            }
            catch (Exception e)
            {
                Logger.Log(new LogEntry(e.Message + e.StackTrace));
            }

            return recordDeleted;
        }

        /// <summary>
        /// Deletes a Attachment
        /// </summary>
        /// <param name="MessageId">Message Id</param>
        /// <returns>Boolean value</returns>
        public static bool DeleteAttachment(int MessageId)
        {
            var recordDeleted = false;
            // Removes every attachment row of one local message and its files, one row at a time
            // and without a transaction. If a Delete throws partway through, the rows and files
            // already handled stay removed and the method returns false.
            if (MessageId <= 0)
            {
                return recordDeleted;
            }

            try
            {
                using (var entity = new EntityManager<Attachment>(EntityManager<Attachment>.ConnectionBehavior.KeepOpen))
                {
                    var attachments = entity.GetAllWhere(x => x.MessageID == MessageId);

                    foreach (var attachment in attachments)
                    {
                        entity.Delete(attachment);
                        DeleteAttachmentFiles(attachment);
                    }
                }

                recordDeleted = true;
            }
            catch (Exception e)
            {
                Logger.Log(new LogEntry(e.Message + e.StackTrace));
            }

            return recordDeleted;
        }

        /// <summary>
        /// Deletes a Attachment
        /// </summary>
        /// <param name="attachment">Attachment</param>
        /// <returns>Boolean value</returns>
        private static bool DeleteAttachment(Attachment attachment, EntityManager<Message> entity)
        {
            // DeleteMessage calls this with its Message manager, so the raw DELETE joins the
            // message's transaction. Exceptions are caught here, so one failing attachment neither
            // stops DeleteMessage's loop nor prevents the message row from being deleted.
            var recordDeleted = false;
            if (attachment == null)
            {
                return recordDeleted;
            }

            if (attachment.Id <= 0)
            {
                return recordDeleted;
            }

            try
            {
                entity.ExecuteNonQuery("DELETE FROM [Attachment] WHERE AttachmentId=?", attachment.Id);

                //delete at the end after database entry delete
                DeleteAttachmentFiles(attachment);
                // The files are deleted as soon as the statement has run, before DeleteMessage
                // commits. A later rollback would restore the row but not the files.
                recordDeleted = true;
            }
            catch (Exception e)
            {
                Logger.Log(new LogEntry(e.Message + e.StackTrace));
            }

            return recordDeleted;
        }

        /// <summary>
        /// Delete the file located on Attachment.FilePath
        /// </summary>
        /// <param name="attachment">Attachment</param>
        private static void DeleteAttachmentFiles(Attachment attachment)
        {
            // Each file is deleted in its own try, so a failure on FilePath does not stop the
            // thumbnail deletion. Every failure is logged with its path and none is rethrown. A
            // null or empty path is skipped.
            try
            {
                if (attachment != null)
                {
                    if (!string.IsNullOrEmpty(attachment.FilePath))
                    {
                        try
                        {
                            // File.Delete does not throw when the file is already gone, so a
                            // repeated call for the same attachment logs nothing.
                            File.Delete(attachment.FilePath);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry(string.Format("Unable to delete attachment\n{0} \n {1}", attachment.FilePath, ex.ToString())));
                        }
                    }

                    // Thumbnail paths that begin with this ;component resource prefix, compared
                    // case-insensitively, refer to a resource inside the client assembly rather
                    // than to a file on disk. They are therefore not passed to File.Delete.
                    if (!string.IsNullOrEmpty(attachment.ThumbnailPath) && !attachment.ThumbnailPath.StartsWith("/WinWELNEFENClient;component", StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            File.Delete(attachment.ThumbnailPath);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry(string.Format("Unable to delete thumbnail\n{0} \n {1}", attachment.ThumbnailPath, ex.ToString())));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(string.Format("Unable to delete attachment files \n {0}", ex.ToString())));
            }
        }

        /// <summary>
        /// Deletes all attachements by Conversation
        /// </summary>
        /// <param name="ConversationId">Conversation Id</param>
        /// <returns>Boolean value</returns>
        public static bool DeleteAttachmentsByConversationId(int ConversationId)
        {
            var recordDeleted = false;

            var query = string.Empty;

            // Conversation ids of 0 or below return false without running a query.
            if (ConversationId > 0)
            {
                try
                {
                    // Rows are selected through the Message table by LocalConversationID, so only
                    // attachments linked by MessageID to that conversation's messages are removed.
                    // Only database rows go: the attachment files stay on disk, unlike in
                    // DeleteConversation, which removes files after its commit.
                    query = "DELETE FROM [Attachment] where [MessageID] in (select [MessageId] from  [Message] WHERE [LocalConversationID]=?);";

                    using (var entity = new EntityManager<Attachment>(EntityManager<Attachment>.ConnectionBehavior.KeepOpen))
                    {
                        entity.ExecuteNonQuery(query, ConversationId);
                    }

                    recordDeleted = true;
                }
                catch (SQLiteException exception)
                {
                    Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
                }
                catch (Exception ex)
                {
                    Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                }
            }

            return recordDeleted;
        }

        #endregion

        #region Contact

        /// <summary>
        /// Insert a Contact
        /// </summary>
        /// <param name="contact">Contact</param>
        /// <returns>Boolean value</returns>
        public static bool InsertContact(Contact contact)
        {
            var recordInserted = false;

            if (contact == null)
            {
                return recordInserted;
            }

            // FirstName is the only required field. A contact without one is not stored, and false
            // is returned.
            if (string.IsNullOrWhiteSpace(contact.FirstName))
            {
                return recordInserted;
            }

            try
            {
                // A missing PicturePath is stored as an empty string, and the caller's object is
                // modified in place.
                if (string.IsNullOrWhiteSpace(contact.PicturePath))
                {
                    contact.PicturePath = "";
                }

                using (var contactEntity = new EntityManager<Contact>(EntityManager<Contact>.ConnectionBehavior.KeepOpen))
                {
                    contactEntity.Insert(contact);
                }

                recordInserted = true;
            }
            catch (Exception e)
            {
                Logger.Log(new LogEntry(e.Message + e.StackTrace));
            }

            return recordInserted;
        }

        /// <summary>
        /// Updates a Contact
        /// </summary>
        /// <param name="contact">Contact</param>
        /// <returns>Boolean</returns>
        public static bool UpdateContact(Contact contact)
        {
            if (contact == null)
            {
                return false;
            }

            var recordUpdated = false;
            var hasCondition = false;
            var parameters = new List<object>();
            var queryBuilder = new StringBuilder();

            // All five columns are written whatever the object holds, so this is a full overwrite
            // of the editable fields rather than a partial update. IsNativeContact is bound as 0
            // or 1 through Convert.ToInt16, and the Id is bound as a string.
            queryBuilder.Append("UPDATE [Contact]");
            queryBuilder.Append(" SET ");
            queryBuilder.Append(" [FirstName]=? ");
            parameters.Add(Convert.ToString(contact.FirstName));

            queryBuilder.Append(",");
            queryBuilder.Append(" [LastName]=? ");
            parameters.Add(Convert.ToString(contact.LastName));

            queryBuilder.Append(",");
            queryBuilder.Append(" [IsNativeContact]=? ");
            parameters.Add(Convert.ToInt16(contact.IsNativeContact));

            queryBuilder.Append(",");
            queryBuilder.Append(" [PicturePath]=? ");
            parameters.Add(Convert.ToString(contact.PicturePath));

            queryBuilder.Append(",");
            queryBuilder.Append(" [WebContactId]=? ");
            parameters.Add(Convert.ToString(contact.WebContactId));

            // Only a positive Id adds the WHERE clause. Without one, hasCondition stays false and
            // the statement, which would otherwise touch every contact, is not run.
            if (contact.Id > 0)
            {

                queryBuilder.Append(" WHERE ContactId=? ");
                parameters.Add(Convert.ToString(contact.Id));
                hasCondition = true;
            }

            var query = queryBuilder.ToString();

            if (!string.IsNullOrWhiteSpace(query))
            {
                if (hasCondition)
                {
                    try
                    {
                        using (var entity = new EntityManager<Contact>(EntityManager<Contact>.ConnectionBehavior.KeepOpen))
                        {
                            entity.ExecuteNonQuery(query, parameters.ToArray());
                        }

                        recordUpdated = true;
                    }
                    catch (Exception e)
                    {
                        Logger.Log(new LogEntry(e.Message + e.StackTrace));
                    }
                }

            }

            return recordUpdated;
        }

        /// <summary>
        /// Deletes a Contact
        /// </summary>
        /// <param name="contact">Contact</param>
        /// <returns>Boolean value</returns>
        public static bool DeleteContact(Contact contact)
        {
            if (contact == null)
            {
                return false;
            }

            if (contact.Id <= 0)
            {
                return false;
            }

            var recordDeleted = false;

            try
            {
                using (var entity = new EntityManager<Contact>(EntityManager<Contact>.ConnectionBehavior.KeepOpen))
                {
                    // Deleting the contact and resetting Address.ContactId to 0 happen in one
                    // transaction. The contact's addresses therefore survive as unassigned rows
                    // instead of being deleted with it.
                    entity.BeginTransaction();
                    entity.Delete(contact);
                    entity.ExecuteNonQuery("Update address SET ContactId = '0' where ContactId=?", contact.Id);
                    entity.CommitTransaction();
                }

                recordDeleted = true;
            }
            catch (Exception e)
            {
                Logger.Log(new LogEntry(e.Message + e.StackTrace));
            }

            return recordDeleted;
        }

        /// <summary>
        /// Save a Contact
        /// </summary>
        /// <param name="contact">Contact</param>
        /// <returns>boolean</returns>
        public static bool SaveContact(Contact contact)
        {
            if (contact == null)
            {
                return false;
            }

            var recordSaved = false;

            // Insert or update is chosen by Id alone. Unlike SaveAddress, nothing looks up an
            // existing contact by content, so saving the same new contact object twice with Id 0
            // calls InsertContact twice.
            if (contact.Id > 0)
            {
                recordSaved = UpdateContact(contact);
            }
            else
            {
                recordSaved = InsertContact(contact);
            }

            return recordSaved;
        }
        #endregion

        #region Conversation Folder

        /// <summary>
        /// Save a Conversation
        /// </summary>
        /// <param name="conversation">Conversation</param>
        /// <returns></returns>
        public static bool InsertConversation(Conversation conversation)
        {
            if (conversation == null)
            {
                return false;
            }

            var recordInserted = false;

            // The conversation row is inserted first, and its participants are then linked through
            // SaveAddressesForConversation, which reads conversation.Id. If the insert left Id at
            // 0, SaveConversation_Address rejects the 0 key and no links are made.
            try
            {
                using (var conversationEntity = new EntityManager<Conversation>(EntityManager<Conversation>.ConnectionBehavior.KeepOpen))
                {
                    conversationEntity.Insert(conversation);

                    SaveAddressesForConversation(conversation);
                }

                recordInserted = true;
            }
            catch (Exception ex)
            {
                // On any failure the work is retried once. If the row never got an Id, the insert
                // is attempted again; otherwise only the address linking is repeated. The method
                // still returns false after the retry, whatever the retry's outcome.
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));

                try
                {
                    if (conversation.Id == 0)
                    {
                        using (var conversationEntity = new EntityManager<Conversation>(EntityManager<Conversation>.ConnectionBehavior.KeepOpen))
                        {
                            conversationEntity.Insert(conversation);

                            SaveAddressesForConversation(conversation);
                        }
                    }
                    else
                    {
                        SaveAddressesForConversation(conversation);
                    }
                }
                catch (Exception exx)
                {
                    Logger.Log(new LogEntry(exx.Message + exx.StackTrace));
                }
            }

            return recordInserted;
        }

        /// <summary>
        /// Save a Conversation
        /// </summary>
        /// <param name="conversation">Conversation</param>
        /// <returns></returns>
        public static bool SaveConversation(Conversation conversation)
        {
            if (conversation == null)
            {
                return false;
            }

            // ConversationId is the string key and Id the local row key. Without a local Id, the
            // string key is resolved first: 0 means unknown, so the row is inserted, and any other
            // value becomes Id and the row is updated. Example: Id 0 with a ConversationId that
            // maps to local row 12 gives Id 12 and an update.
            if (conversation.Id == 0 && !string.IsNullOrWhiteSpace(conversation.ConversationId))
            {
                var conversationId = QueryManager.GetConversationLocalIDByConversationID(conversation.ConversationId);

                if (conversationId == 0)
                {
                    return InsertConversation(conversation);
                }
                else
                {
                    conversation.Id = conversationId;
                    return UpdateConversation(conversation);
                }
            }
            else if (conversation.Id > 0 && !string.IsNullOrWhiteSpace(conversation.ConversationId))
            {
                // When both keys are present the row is updated directly. Every other combination,
                // including a positive Id with a blank ConversationId, goes to InsertConversation.
                return UpdateConversation(conversation);
            }
            else
            {
                return InsertConversation(conversation);
            }
        }

        /// <summary>
        /// Update a Conversation
        /// </summary>
        /// <param name="conversation">Conversation</param>
        /// <returns></returns>
        public static bool UpdateConversation(Conversation conversation)
        {
            if (conversation == null)
            {
                return false;
            }

            var recordUpdated = false;
            var hasCondition = false;
            var queryBuilder = new StringBuilder();
            var parameters = new List<object>();

            // Date is always written. In this method hasCondition means that at least one optional
            // column was added, not that a WHERE clause exists, and the statement runs only when
            // both are true.
            queryBuilder.Append("UPDATE [Conversation]");
            queryBuilder.Append(" SET ");
            queryBuilder.Append(" [Date]=? ");
            parameters.Add(conversation.Date);

            if (!string.IsNullOrWhiteSpace(conversation.ConversationId))
            {
                queryBuilder.Append(",");
                queryBuilder.Append(" [ConversationId]=? ");
                parameters.Add(conversation.ConversationId);

                hasCondition = true;
            }

            // The test accepts 0, so an unread count can be reset through this method. A negative
            // count leaves the stored value as it is.
            if (conversation.UnReadMessageCount >= 0)
            {
                queryBuilder.Append(",");
                queryBuilder.Append(" [UnreadMessageCount]=? ");
                parameters.Add(conversation.UnReadMessageCount);

                hasCondition = true;
            }

            // HighestMessageID is written whenever it is non-zero, so this path can lower it.
            // UpdateConversationHighestMessageId is the path that only raises it.
            if (conversation.HighestMessageID != 0)
            {
                queryBuilder.Append(",");
                queryBuilder.Append(" [HighestMessageID]=? ");
                parameters.Add(conversation.HighestMessageID);

                hasCondition = true;
            }

            // The local Id wins over ConversationId. Example: Id 5, blank ConversationId, unread
            // -1 and HighestMessageID 0 add no optional column, so hasCondition stays false and
            // false is returned. With a ConversationId present, that column alone makes the
            // statement run.
            if (conversation.Id > 0)
            {
                queryBuilder.Append(" WHERE Id=? ");
                parameters.Add(conversation.Id);
            }
            else if (!string.IsNullOrWhiteSpace(conversation.ConversationId))
            {
                queryBuilder.Append(" WHERE ConversationId=? ");
                parameters.Add(conversation.ConversationId);
            }

            var query = queryBuilder.ToString();

            if (!string.IsNullOrWhiteSpace(query) && query.Contains("WHERE"))
            {
                if (hasCondition)
                {
                    try
                    {
                        using (var conversationEntity = new EntityManager<Conversation>(EntityManager<Conversation>.ConnectionBehavior.KeepOpen))
                        {
                            // A transaction wraps this single statement. The commit is reached
                            // only when ExecuteNonQuery does not throw.
                            conversationEntity.BeginTransaction();

                            conversationEntity.ExecuteNonQuery(query, parameters.ToArray());

                            conversationEntity.CommitTransaction();
                        }

                        recordUpdated = true;
                    }
                    catch (Exception e)
                    {
                        Logger.Log(new LogEntry(e.Message + e.StackTrace));
                    }
                }
            }

            return recordUpdated;
        }

        /// <summary>
        /// Increment Conversation Unread Count
        /// </summary>
        /// <param name="conversationId">Conversation Id</param>
        /// <returns>Integer value</returns>
        public static int IncrementConversationUnreadCount(string conversationId)
        {
            // -1 is returned for a blank id, an unknown conversation or a failed write. Any other
            // return is the newly stored count.
            if (!string.IsNullOrWhiteSpace(conversationId))
            {
                var conversation = QueryManager.GetConversationByConversationId(conversationId);

                if (conversation == null)
                {
                    return -1;
                }

                // The new value is computed from the count read through QueryManager, not by SQL
                // arithmetic, and is written as a plain number. Example: a stored 3 is written as
                // 4, and 4 is returned.
                var query = "UPDATE [conversation] SET [UnreadMessageCount]=? where ConversationId=?";

                try
                {
                    using (var entity = new EntityManager<Conversation>(EntityManager<Conversation>.ConnectionBehavior.KeepOpen))
                    {
                        entity.ExecuteNonQuery(query, conversation.UnReadMessageCount + 1, conversationId);
                    }

                    return conversation.UnReadMessageCount + 1;
                }
                catch (SQLiteException exception)
                {
                    Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
                }
                catch (Exception e)
                {
                    Logger.Log(new LogEntry(e.Message + e.StackTrace));
                }
            }

            return -1;
        }

        /// <summary>
        /// Decrement Conversation Unread Count
        /// </summary>
        /// <param name="conversationId">Conversation Id</param>
        /// <returns>Integer value</returns>
        public static int DecrementConversationUnreadCount(string conversationId)
        {
            var newUnReadCount = -1;

            if (!string.IsNullOrWhiteSpace(conversationId))
            {
                var conversation = QueryManager.GetConversationByConversationId(conversationId);

                if (conversation == null)
                {
                    return -1;
                }

                var query = "UPDATE [conversation] SET [UnreadMessageCount]=? where ConversationId=?";

                try
                {
                    // The stored count is clamped at 0: 4 becomes 3, while 0 or a negative stored
                    // value becomes 0.
                    if (conversation.UnReadMessageCount > 0)
                    {
                        newUnReadCount = conversation.UnReadMessageCount - 1;
                    }
                    else
                    {
                        newUnReadCount = 0;
                    }

                    using (var entity = new EntityManager<Conversation>(EntityManager<Conversation>.ConnectionBehavior.KeepOpen))
                    {
                        entity.ExecuteNonQuery(query, newUnReadCount, conversationId);
                    }
                }
                catch (SQLiteException exception)
                {
                    Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
                }
                catch (Exception e)
                {
                    Logger.Log(new LogEntry(e.Message + e.StackTrace));
                }
            }

            return newUnReadCount;
        }

        /// <summary>
        /// Delete a Conversation
        /// </summary>
        /// <param name="conversation">Conversation</param>
        /// <returns></returns>
        public static bool DeleteConversation(Conversation conversation)
        {
            var recordDeleted = false;

            if (conversation == null)
            {
                return recordDeleted;
            }

            // The attachment records are fetched by the string ConversationId before anything is
            // deleted, because their FilePath and ThumbnailPath are needed to remove the files
            // once the rows are gone.
            var attachments = QueryManager.GetAttachmentForConversationId(conversation.ConversationId);

            // The manager is created without using so that one instance can span the transaction,
            // the rollbacks in the catch blocks and the Dispose in finally.
            EntityManager<Conversation> conversationEntity = new EntityManager<Conversation>(EntityManager<Conversation>.ConnectionBehavior.KeepOpen);

            try
            {
                // If the transaction cannot be started, nothing has been changed and false is
                // returned.
                conversationEntity.BeginTransaction();
            }
            catch (SQLiteException exception)
            {
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
                return recordDeleted;
            }
            catch (Exception e)
            {
                Logger.Log(new LogEntry(e.Message + e.StackTrace));
                return recordDeleted;
            }

            try
            {
                // The steps run in this order: events of the conversation's messages, then their
                // attachment rows, then the messages are flagged IsDeleting instead of being
                // deleted, then the address links, and the conversation row last. These first four
                // statements key on the local Id only.
                var query = "DELETE FROM Event where MessageID in (select MessageId from  Message WHERE LocalConversationID=?);";

                conversationEntity.ExecuteNonQuery(query, conversation.Id);

                conversationEntity.ExecuteNonQuery("DELETE FROM [Attachment] where [MessageID] in (select [MessageId] from  [Message] WHERE [LocalConversationID]=?);", conversation.Id);

                conversationEntity.ExecuteNonQuery("Update [Message] set IsDeleting = 1 WHERE LocalConversationID=?;", conversation.Id);

                conversationEntity.ExecuteNonQuery("DELETE FROM [Conversation_Address] where [ConversationId]=?", conversation.Id);
                query = string.Empty;

                var parameters = new List<object>();

                // The conversation row itself is deleted by local Id when that is positive,
                // otherwise by ConversationId. With neither key the method returns false before
                // committing, and finally still disposes the manager.
                if (conversation.Id > 0)
                {
                    query = "DELETE FROM [Conversation] WHERE Id=?;";
                    parameters.Add(conversation.Id);
                }
                else if (!string.IsNullOrWhiteSpace(conversation.ConversationId))
                {
                    query = "DELETE FROM [Conversation] WHERE ConversationId=?;";
                    parameters.Add(conversation.ConversationId);
                }
                else
                {
                    return recordDeleted;
                }

                if (!string.IsNullOrWhiteSpace(query))
                {
                    conversationEntity.ExecuteNonQuery(query, parameters.ToArray());

                    // recordDeleted becomes true only after the commit has returned.
                    conversationEntity.CommitTransaction();

                    recordDeleted = true;
                }

                // Files are removed only after the commit, so a rollback leaves every file in
                // place. Failures while deleting files are logged inside DeleteAttachmentFiles and
                // do not change the result.
                if (attachments != null)
                {
                    foreach (var attachment in attachments)
                    {
                        DeleteAttachmentFiles(attachment);
                    }
                }
            }
            catch (SQLiteException squilException)
            {
                if (conversationEntity != null)
                {
                    // The rollback undoes all statements run so far, because they all ran in the
                    // one transaction on this manager.
                    conversationEntity.RollbackTransaction();
                }
                Logger.Log(new LogEntry(squilException.Message));
            }
            catch (Exception excp)
            {
                if (conversationEntity != null)
                {
                    conversationEntity.RollbackTransaction();
                }
                Logger.Log(new LogEntry(excp.Message));
            }
            finally
            {
                // Dispose runs on every path after the transaction began, including the early
                // return when no key is present.
                conversationEntity.Dispose();
            }

            return recordDeleted;
        }

        /// <summary>
        /// Save Addresses for new Conversation
        /// </summary>
        /// <param name="conversation">Conversation</param>
        /// <returns>Boolean</returns>
        public static List<Address> SaveAddressesForNewConversation(Conversation conversation)
        {
            if (conversation == null)
            {
                return null;
            }

            // ConversationId is read as a list of participant address contents separated by ';'.
            if (string.IsNullOrWhiteSpace(conversation.ConversationId))
            {
                return null;
            }

            var addressList = conversation.ConversationId;

            // An empty slot between two separators stands for the local user, so each ';;' becomes
            // ';' + UserSettings.MDN + ';'. Example: A;;B becomes A;M;B when the MDN is M.
            if (addressList.Contains(";;"))
            {
                var myMDN = UserSettings.MDN;
                addressList = addressList.Replace(";;", ";" + myMDN + ";");
            }

            List<Address> returnAddress = new List<Address>();

            string[] addressContents = addressList.Split(';');

            // A ConversationId of exactly ';' splits into two empty parts and is read as a
            // conversation containing only the local user, whose MDN is saved and linked. Other
            // inputs skip this block, and the loop below ignores empty parts.
            if (addressContents.Count() == 2 && string.IsNullOrWhiteSpace(addressContents[0]) && string.IsNullOrWhiteSpace(addressContents[1]))
            {
                var address = new Address();
                address.Content = UserSettings.MDN;

                var addressInserterd = SaveAddress(address);

                if (addressInserterd)
                {
                    SaveConversation_Address(conversation.Id, address.Id);
                    returnAddress.Add(address);
                }
            }

            foreach (var str in addressContents)
            {
                if (!string.IsNullOrWhiteSpace(str))
                {
                    // Each part is looked up by exact content. A known address is linked; an
                    // unknown one is created as a Mobile address, saved, then linked. The address
                    // is added to the returned list whether or not SaveConversation_Address
                    // inserted a link, because that result is not checked.
                    var address = QueryManager.GetAddressByContent(str);

                    if (address != null)
                    {
                        //the related conversation id and address id is inserted in to Conversation_Address table
                        SaveConversation_Address(conversation.Id, address.Id);

                        returnAddress.Add(address);

                    }
                    else
                    {
                        var addressTemp = new Address();
                        addressTemp.Content = str;
                        addressTemp.ContentType = ContentType.Mobile;


                        var addressInserterd = SaveAddress(addressTemp);

                        if (addressInserterd)
                        {
                            SaveConversation_Address(conversation.Id, addressTemp.Id);
                            returnAddress.Add(addressTemp);
                        }
                    }
                }
            }

            // Addresses appear in the order of the parts. A null conversation or a blank
            // ConversationId returns null, not an empty list.
            return returnAddress;
        }

        /// <summary>
        /// Save Addresses for Conversation
        /// </summary>
        /// <param name="conversation">Conversation</param>
        /// <returns>Boolean</returns>
        public static bool SaveAddressesForConversation(Conversation conversation)
        {
            // Parses and links addresses exactly as SaveAddressesForNewConversation does, but does
            // not collect them. Once the guards pass, the result is true whatever happened to the
            // individual saves and links.
            bool recordSaved = false;

            if (conversation == null)
            {
                return recordSaved;
            }

            if (string.IsNullOrWhiteSpace(conversation.ConversationId))
            {
                return recordSaved;
            }

            var addressList = conversation.ConversationId;

            if (addressList.Contains(";;"))
            {
                var myMDN = UserSettings.MDN;
                addressList = addressList.Replace(";;", ";" + myMDN + ";");
            }

            string[] addressContents = addressList.Split(';');

            // As in SaveAddressesForNewConversation, a ConversationId of exactly ';' links only
            // the local user's address.
            if (addressContents.Count() == 2 && string.IsNullOrWhiteSpace(addressContents[0]) && string.IsNullOrWhiteSpace(addressContents[1]))
            {
                var address = new Address();
                address.Content = UserSettings.MDN;

                var addressInserterd = SaveAddress(address);

                if (addressInserterd)
                {
                    SaveConversation_Address(conversation.Id, address.Id);
                }
            }

            foreach (var str in addressContents)
            {
                if (!string.IsNullOrWhiteSpace(str))
                {
                    var address = QueryManager.GetAddressByContent(str);

                    if (address != null)
                    {
                        //the related conversation id and address id is inserted in to Conversation_Address table
                        SaveConversation_Address(conversation.Id, address.Id);
                    }
                    else
                    {
                        var addressTemp = new Address();
                        addressTemp.Content = str;
                        // Addresses created from the list are typed Mobile, while the local-user
                        // address created above keeps the default ContentType.
                        addressTemp.ContentType = ContentType.Mobile;


                        var addressInserterd = SaveAddress(addressTemp);

                        if (addressInserterd)
                        {
                            SaveConversation_Address(conversation.Id, addressTemp.Id);
                        }
                    }
                }
            }

            recordSaved = true;

            return recordSaved;
        }

        /// <summary>
        ///  Save ConversationAddress
        /// </summary>
        /// <param name="conversationId">Integer value</param>
        /// <param name="addressID">Integer value</param>
        /// <returns></returns>
        public static bool SaveConversation_Address(int conversationId, int addressID)
        {
            // A 0 key on either side means unsaved data, and false is returned.
            if (conversationId == 0 || addressID == 0)
            {
                return false;
            }

            bool recordSaved = false;

            // The existence check keeps each pair linked once. False is returned both when the
            // pair is already linked and when the insert fails, so false does not by itself mean
            // an error.
            var exists = IsConversation_AddressExsits(conversationId, addressID);
            if (!exists)
            {
                recordSaved = InsertConversation_Address(conversationId, addressID);
            }

            return recordSaved;
        }

        /// <summary>
        ///  Insert Conversation_Address
        /// </summary>
        /// <param name="conversationId">Integer value</param>
        /// <param name="addressId">Integer value</param>
        /// <returns></returns>
        public static bool InsertConversation_Address(int conversationId, int addressId)
        {
            // Unlike SaveConversation_Address, this inserts without checking for an existing pair.
            // Calling it twice with the same ids issues two inserts.
            if (conversationId == 0 || addressId == 0)
            {
                return false;
            }

            bool recordInserted = false;

            try
            {
                var conversation_Address = new ConversationAddress
                {
                    AddressId = addressId,
                    ConversationId = conversationId
                };

                using (var entity = new EntityManager<ConversationAddress>(EntityManager<ConversationAddress>.ConnectionBehavior.KeepOpen))
                {
                    entity.Insert(conversation_Address);
                }

                recordInserted = true;
            }
            catch (Exception e)
            {
                Logger.Log(new LogEntry(e.Message + e.StackTrace));
            }

            return recordInserted;
        }

        /// <summary>
        /// Check whether Conversation_Address already Exsits
        /// </summary>
        /// <param name="conversationId">Integer value</param>
        /// <param name="addressID">Integer value</param>
        /// <returns></returns>
        private static bool IsConversation_AddressExsits(int conversationId, int addressID)
        {
            bool exists = false;

            //return if already both or any one of the value is empty
            if (conversationId == 0 || addressID == 0)
            {
                return false;
            }

            // A lookup exception is logged and reported as not linked, so SaveConversation_Address
            // then goes on to attempt the insert.
            try
            {
                using (var entity = new EntityManager<ConversationAddress>(EntityManager<ConversationAddress>.ConnectionBehavior.KeepOpen))
                {
                    //retrive the Conversation_Address record from the database
                    var data = entity.GetOne(x => x.AddressId == addressID && x.ConversationId == conversationId);

                    if (data != null)
                    {
                        exists = true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(new LogEntry(e.Message + e.StackTrace));
            }

            return exists;

        }

        /// <summary>
        /// Updates the Highest Message Id of a conversation if the incoming Id is greater than the existing.
        /// </summary>
        /// <param name="conversationId">Integer value</param>
        /// <param name="messageID">Integer value</param>
        public static void UpdateConversationHighestMessageId(string conversationId, int messageID)
        {
            // The comparison is in the WHERE clause, so the value only rises and the check and the
            // write happen in one statement. Example: a stored 40 with messageID 55 becomes 55,
            // while messageID 30 changes nothing. A NULL HighestMessageID is not updated, because
            // NULL < ? is not true in SQL.
            string query = "UPDATE [Conversation] SET [HighestMessageID] = ? WHERE ConversationId=? AND [HighestMessageID]<?;";

            try
            {
                using (var entity = new EntityManager<Conversation>(EntityManager<Conversation>.ConnectionBehavior.KeepOpen))
                {
                    // messageID is bound twice, once as the new value and once for the comparison.
                    entity.ExecuteNonQuery(query, messageID, conversationId, messageID);
                }
            }
            catch (SQLiteException exception)
            {
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
            }
            catch (Exception exception)
            {
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
            }
        }

        /// <summary>
        /// Sets the deleting flag of a conversation and of its messages.
        /// </summary>
        /// <param name="conversationId">Integer value</param>
        /// <param name="isDelete">Deleting flag</param>
        public static bool SetConversationDeleteFlag(int conversationId, bool isDelete)
        {
            // The conversation and every message with that LocalConversationID get the same
            // IsDeleting value inside one transaction. DeletedDate is not set here, unlike in
            // SetMessageDeleteFlag, so DeleteMessagesDeletedFiveDaysbefore sees whatever
            // DeletedDate those messages already had.
            string query = "UPDATE [Conversation] SET [IsDeleting] = ? WHERE Id=? ;";
            string queryMessage = "UPDATE [Message] SET [IsDeleting] = ? WHERE LocalConversationID=? ;";
            var isSuccessFull = false;
            try
            {
                using (var entity = new EntityManager<Conversation>(EntityManager<Conversation>.ConnectionBehavior.KeepOpen))
                {
                    entity.BeginTransaction();
                    entity.ExecuteNonQuery(query, isDelete, conversationId);
                    entity.ExecuteNonQuery(queryMessage, isDelete, conversationId);
                    entity.CommitTransaction();
                    isSuccessFull = true;
                }

            }
            catch (SQLiteException exception)
            {
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
            }
            catch (Exception exception)
            {
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
            }
            return isSuccessFull;
        }
        #endregion

        #region Event
        /// <summary>
        /// Insert Event
        /// </summary>
        /// <param name="messageEvent">Event</param>
        /// <returns>boolean value</returns>
        public static bool InsertEvent(Event messageEvent)
        {
            // Passing null makes the private overload open and dispose a manager of its own.
            return InsertEvent(messageEvent, null);
        }

        /// <summary>
        /// Insert Event
        /// </summary>
        /// <param name="messageEvent">Event</param>
        /// <returns>boolean value</returns>
        private static bool InsertEvent(Event messageEvent, EntityManager<Event> existingEntity)
        {
            if (messageEvent == null)
            {
                return false;
            }

            var recordInserted = false;

            try
            {
                // Blank ErrorType and ErrorCode are stored as empty strings, and the event object
                // is modified in place.
                if (string.IsNullOrWhiteSpace(messageEvent.ErrorType))
                {
                    messageEvent.ErrorType = "";
                }

                if (string.IsNullOrWhiteSpace(messageEvent.ErrorCode))
                {
                    messageEvent.ErrorCode = "";
                }


                // A supplied manager is used as is and not disposed, so the insert joins the
                // caller's transaction; BatchSaveEvents relies on this.
                if (existingEntity != null)
                {
                    existingEntity.Insert(messageEvent);
                }
                else
                {
                    using (var messageEventEntity = new EntityManager<Event>(EntityManager<Event>.ConnectionBehavior.KeepOpen))
                    {
                        messageEventEntity.Insert(messageEvent);
                    }
                }

                recordInserted = true;
            }
            catch (SQLiteException exception)
            {
                //Error occured while inserting the event
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
            }
            catch (Exception e)
            {
                Logger.Log(new LogEntry(e.Message + e.StackTrace));
            }

            return recordInserted;
        }

        /// <summary>
        /// Updates An Event
        /// </summary>
        /// <param name="messageEvent">Event</param>
        /// <returns>Boolean value</returns>
        public static bool UpdateEvent(Event messageEvent)
        {
            // Passing null makes the private overload open and dispose a manager of its own.
            return UpdateEvent(messageEvent, null);
        }

        /// <summary>
        /// Updates An Event
        /// </summary>
        /// <param name="messageEvent">Event</param>
        /// <returns>Boolean value</returns>
        private static bool UpdateEvent(Event messageEvent, EntityManager<Event> existingEntity)
        {
            if (messageEvent == null)
            {
                return false;
            }

            // At least one key is needed: the event's own Id or the MessageId it belongs to.
            if (messageEvent.Id == 0 && messageEvent.MessageId == 0)
            {
                return false;
            }

            var recordUpdated = false;
            var parameters = new List<object>();
            var queryBuilder = new StringBuilder();

            queryBuilder.Append("UPDATE [Event]");
            queryBuilder.Append(" SET ");

            // Action is always written. The other columns are written only when they carry a
            // value: a Priority of 0 or more, a non-zero RetryCount, non-blank error texts and a
            // LastRetryTime other than DateTime.MinValue. A RetryCount of 0 therefore cannot be
            // written back through this method.
            queryBuilder.Append(" [Action]=? ");
            parameters.Add(messageEvent.Action);

            if (messageEvent.Priority >= 0)
            {
                queryBuilder.Append(",");
                queryBuilder.Append(" [Priority]=? ");
                parameters.Add(messageEvent.Priority);
            }

            if (messageEvent.RetryCount != 0)
            {
                queryBuilder.Append(",");
                queryBuilder.Append(" [RetryCount]=? ");
                parameters.Add(messageEvent.RetryCount);
            }

            if (!string.IsNullOrWhiteSpace(messageEvent.ErrorType))
            {
                queryBuilder.Append(",");
                queryBuilder.Append(" [ErrorType]=? ");
                parameters.Add(messageEvent.ErrorType);
            }

            if (!string.IsNullOrWhiteSpace(messageEvent.ErrorCode))
            {
                queryBuilder.Append(",");
                queryBuilder.Append(" [ErrorCode]=? ");
                parameters.Add(messageEvent.ErrorCode);
            }

            if (messageEvent.LastRetryTime != DateTime.MinValue)
            {
                queryBuilder.Append(",");
                queryBuilder.Append(" [LastRetryTime]=? ");
                parameters.Add(messageEvent.LastRetryTime);
            }

            // EventId wins over MessageID. When the key is MessageID, the statement updates every
            // event of that message. A negative Id with MessageId 0 gets no WHERE clause, and the
            // statement is not run.
            if (messageEvent.Id > 0)
            {
                queryBuilder.Append(" WHERE EventId=? ");
                parameters.Add(messageEvent.Id);
            }
            else if (messageEvent.MessageId > 0)
            {
                queryBuilder.Append(" WHERE MessageID=? ");
                parameters.Add(messageEvent.MessageId);
            }

            var query = queryBuilder.ToString();

            if (!string.IsNullOrWhiteSpace(query) && query.Contains("WHERE"))
            {
                try
                {
                    // As in InsertEvent, a borrowed manager is left open for its owner, so the
                    // update joins that manager's transaction.
                    if (existingEntity != null)
                    {
                        existingEntity.ExecuteNonQuery(query, parameters.ToArray());
                    }
                    else
                    {
                        using (var messageEventEntity = new EntityManager<Event>(EntityManager<Event>.ConnectionBehavior.KeepOpen))
                        {
                            messageEventEntity.ExecuteNonQuery(query, parameters.ToArray());
                        }
                    }

                    recordUpdated = true;
                }
                catch (SQLiteException exception)
                {
                    Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
                }
                catch (Exception e)
                {
                    Logger.Log(new LogEntry(e.Message + e.StackTrace));
                }
            }

            return recordUpdated;
        }

        /// <summary>
        /// Deletes A Event
        /// </summary>
        /// <param name="messageEvent">Event</param>
        /// <returns>Boolean value</returns>
        public static bool DeleteEvent(Event messageEvent)
        {
            var recordDeleted = false;

            if (messageEvent == null)
            {
                return recordDeleted;
            }

            if (messageEvent.Id == 0 && messageEvent.MessageId == 0)
            {
                return recordDeleted;
            }

            var tempQuery = string.Empty;

            // Rows are removed by EventId when the Id is positive, or by MessageID when the Id is
            // exactly 0, which removes every event of that message. A negative Id returns false.
            if (messageEvent.Id > 0)
            {
                tempQuery = "DELETE FROM [Event] WHERE EventId=?;";
            }
            else if (messageEvent.Id == 0 && messageEvent.MessageId > 0)
            {
                tempQuery = "DELETE FROM [Event] WHERE MessageID=?;";
            }
            else
            {
                return recordDeleted;
            }

            var parameters = new List<object>();

            if (!string.IsNullOrWhiteSpace(tempQuery))
            {
                try
                {
                    // The parameter is chosen by the same test as the query text, so the single
                    // placeholder receives the matching key.
                    if (messageEvent.Id > 0)
                    {
                        parameters.Add(messageEvent.Id);
                    }
                    else
                    {
                        parameters.Add(messageEvent.MessageId);
                    }

                    using (var entity = new EntityManager<Event>(EntityManager<Event>.ConnectionBehavior.KeepOpen))
                    {
                        entity.BeginTransaction();

                        entity.ExecuteNonQuery(tempQuery, parameters.ToArray());

                        entity.CommitTransaction();
                    }

                    recordDeleted = true;
                }
                catch (SQLiteException exception)
                {
                    Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
                }
                catch (Exception e)
                {
                    Logger.Log(new LogEntry(e.Message + e.StackTrace));
                }
            }

            return recordDeleted;
        }

        /// <summary>
        /// Deletes A Events from given id
        /// </summary>
        /// <param name="eventId">Event Id</param>
        /// <returns>Boolean value</returns>
        public static bool DeleteEventFromEventId(int eventId)
        {
            // There is no validation: an id that matches nothing still returns true, since only an
            // exception marks failure.
            var recordDeleted = false;
            try
            {
                string tempQuery = "DELETE FROM [Event] WHERE EventId=?;";

                using (var entity = new EntityManager<Event>(EntityManager<Event>.ConnectionBehavior.KeepOpen))
                {
                    entity.BeginTransaction();

                    entity.ExecuteNonQuery(tempQuery, eventId);

                    entity.CommitTransaction();
                }

                recordDeleted = true;
            }
            catch (SQLiteException exception)
            {
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
            }
            catch (Exception e)
            {
                Logger.Log(new LogEntry(e.Message + e.StackTrace));
            }
            return recordDeleted;
        }

        /// <summary>
        /// Save Event
        /// </summary>
        /// <param name="messageEvent">Event</param>
        /// <returns>boolean</returns>
        public static bool SaveEvent(Event messageEvent)
        {
            if (messageEvent == null)
            {
                return false;
            }

            // Id 0 means a new event. Any other Id, even a negative one, goes to UpdateEvent,
            // which falls back to MessageId as the key when the Id is not positive.
            if (messageEvent.Id == 0)
            {
                return InsertEvent(messageEvent);
            }
            else
            {
                return UpdateEvent(messageEvent);
            }
        }

        /// <summary>
        /// Save Event
        /// </summary>
        /// <param name="messageEvent">Event</param>
        /// <returns>boolean</returns>
        internal static bool SaveEvent(Event messageEvent, EntityManager<Event> existingEntity)
        {
            if (messageEvent == null)
            {
                return false;
            }

            // Makes the same decision as SaveEvent, but on the caller's manager, so the insert or
            // update becomes part of the caller's transaction.
            if (messageEvent.Id == 0)
            {
                return InsertEvent(messageEvent, existingEntity);
            }
            else
            {
                return UpdateEvent(messageEvent, existingEntity);
            }
        }

        /// <summary>
        /// Increments Event RetryCount
        /// </summary>
        /// <param name="eventID">Integer value</param>
        /// <returns>Boolean value</returns>
        public static bool IncrementRetryCount(int eventID)
        {
            if (eventID > 0)
            {
                // The current RetryCount is read through QueryManager, and count + 1 is written by
                // EventId. Example: 2 becomes 3. False means a non-positive id, an unknown event
                // or a failed write.
                var eventFromDb = QueryManager.GetEventById(eventID);

                if (eventFromDb == null)
                {
                    return false;
                }

                var query = "UPDATE [Event] SET [RetryCount]=? where EventId=?";

                try
                {
                    using (var entity = new EntityManager<Event>(EntityManager<Event>.ConnectionBehavior.KeepOpen))
                    {
                        entity.ExecuteNonQuery(query, eventFromDb.RetryCount + 1, eventID);
                    }

                    return true;
                }
                catch (SQLiteException exception)
                {
                    Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
                }
                catch (Exception e)
                {
                    Logger.Log(new LogEntry(e.Message + e.StackTrace));
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes all event by Conversation
        /// </summary>
        /// <param name="ConversationId">Conversation Id</param>
        /// <returns>Boolean value</returns>
        public static bool DeleteEventsByConversationId(int ConversationId)
        {
            var recordDeleted = false;

            var query = string.Empty;

            // Runs the same subquery that DeleteConversation runs as its first step, usable on its
            // own. Ids of 0 or below return false.
            if (ConversationId > 0)
            {
                try
                {
                    query = "DELETE FROM Event where MessageID in (select MessageId from  Message WHERE LocalConversationID=?);";

                    using (var entity = new EntityManager<Event>(EntityManager<Event>.ConnectionBehavior.KeepOpen))
                    {
                        entity.ExecuteNonQuery(query, ConversationId);
                    }

                    recordDeleted = true;
                }
                catch (SQLiteException exception)
                {
                    Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
                }
                catch (Exception ex)
                {
                    Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                }
            }

            return recordDeleted;
        }

        /// <summary>
        /// Saves batch events and snapshots using the save point technique
        /// </summary>
        /// <param name="lstEvents">List of events</param>
        /// <returns>boolean value</returns>
        public static bool BatchSaveEvents(string conversationID, List<Event> lstEvents)
        {
            // highestMessageID and lowestMessageID hold the conversation's stored sync snapshot
            // bounds. This batch widens them, and they are stored again together with the events.
            bool success = false;
            int highestMessageID = 0;
            int lowestMessageID = 0;

            if (lstEvents != null && lstEvents.Count > 0)
            {
                try
                {
                    // If the stored snapshot cannot be read, the batch is not written at all and
                    // false is returned.
                    success = QueryManager.GetSyncSnapshot(conversationID, out highestMessageID, out lowestMessageID);

                    if (!success)
                    {
                        return success;
                    }

                    if (lstEvents == null)
                    {
                        return false;
                    }

                    if (lstEvents.Count <= 0)
                    {
                        return false;
                    }

                    // The list is read as ordered from the highest MessageId down to the lowest:
                    // its first element can raise the upper bound, its last can lower the lower
                    // bound, and a stored 0 counts as no bound yet. Example: stored 100 and 50
                    // with a batch running from 120 down to 40 gives 120 and 40, while a batch
                    // from 90 to 60 leaves 100 and 50.
                    if (highestMessageID == 0)
                    {
                        highestMessageID = lstEvents[0].MessageId;
                    }
                    else
                    {
                        highestMessageID = (lstEvents[0].MessageId > highestMessageID) ? lstEvents[0].MessageId : highestMessageID;
                    }

                    if (lowestMessageID == 0)
                    {
                        lowestMessageID = lstEvents[lstEvents.Count - 1].MessageId;
                    }
                    else
                    {
                        lowestMessageID = (lstEvents[lstEvents.Count - 1].MessageId < lowestMessageID) ? lstEvents[lstEvents.Count - 1].MessageId : lowestMessageID;
                    }
                    
                    using (var batchOperation = new EntityManager<Event>(EntityManager<Event>.ConnectionBehavior.KeepOpen))
                    {
                        // Every event and the snapshot go through this one manager and
                        // transaction. Either all of them are committed, or, after a save reports
                        // false, the whole batch is rolled back.
                        batchOperation.BeginTransaction();

                        // perform operation
                        for (int i = 0; i < lstEvents.Count; i++)
                        {
                            success = SaveEvent(lstEvents[i], batchOperation);

                            if (!success)
                            {
                                // Stopping at the first failure leaves success false. That both
                                // skips the snapshot write and leads to the rollback below.
                                break;
                            }
                        }

                        if (success)
                        {
                            // The snapshot is written only after every event has saved, on the
                            // same manager, so the widened bounds are committed only together with
                            // the events they cover.
                            success = SaveSyncSnapshot(conversationID, highestMessageID, lowestMessageID, batchOperation);
                        }

                        if (success)
                        {
                            batchOperation.CommitTransaction();
                        }
                        else
                        {
                            batchOperation.RollbackTransaction();
                        }
                    }
                }
                catch (SQLiteException exception)
                {
                    Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
                }
                catch (Exception ex)
                {
                    Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                }
            }

            return success;
        }

        /// <summary>
        /// Saves batch events using the save point technique
        /// </summary>
        /// <param name="lstEvents">List of events</param>
        /// <returns>boolean value</returns>
        public static bool BatchSaveEvents(List<Event> lstEvents)
        {
            // Runs the same transactional loop as the snapshot overload, without the snapshot
            // step. A null or empty list returns false.
            bool success = false;

            if (lstEvents != null && lstEvents.Count > 0)
            {
                try
                {
                    using (var batchOperation = new EntityManager<Event>(EntityManager<Event>.ConnectionBehavior.KeepOpen))
                    {
                        batchOperation.BeginTransaction();

                        // perform operation
                        for (int i = 0; i < lstEvents.Count; i++)
                        {
                            success = SaveEvent(lstEvents[i], batchOperation);

                            if (!success)
                            {
                                break;
                            }
                        }

                        if (success)
                        {
                            batchOperation.CommitTransaction();
                        }
                        else
                        {
                            batchOperation.RollbackTransaction();
                        }
                    }
                }
                catch (SQLiteException exception)
                {
                    Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
                }
                catch (Exception ex)
                {
                    Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                }
            }

            return success;
        }

        /// <summary>
        /// Inserts a message with its attachment, delivery statuses and send event in one transaction
        /// </summary>
        /// <returns>Id of the send event, -1 on failure</returns>
        public static int InsertMessageWithAttachment(Message Message, Attachment attachment, List<DeliveryStatus> Delstats, string ConversationId)
        {
            if (Message == null)
            {
                return -1;
            }

            // A raw connection from ConnectionManager carries one transaction, and each
            // EntityManager below is built on it. The message, attachment, delivery statuses and
            // Send event are therefore committed or rolled back together.
            SQLiteConnection transaction = null;
            try
            {
                transaction = ConnectionManager.GetConnection();
                transaction.BeginTransaction();
                EntityManager<Message> messageEntity = new EntityManager<Message>(transaction);
                messageEntity.Insert(Message);
                string mess = "Insert message  for Message UID: " + Message.UID + " Message Id: " + Message.Id + " Message Date: " + Message.Date + " Message Status : " + Message.Status.ToString();
                Logger.Log(new LogEntry(mess));
                if (attachment != null)
                {
                    // Dependent rows take their MessageID from Message.Id as read right after the
                    // message insert, so they rely on that insert having set the new key.
                    attachment.MessageID = Message.Id;
                    EntityManager<Attachment> attachmentEntity = new EntityManager<Attachment>(transaction);
                    // The attachment is inserted directly, without InsertAttachment's validation,
                    // MessageID resolution or empty-string normalisation.
                    attachmentEntity.Insert(attachment);
                }
                if (Delstats != null)
                {
                    EntityManager<DeliveryStatus> deleiveryEntity = new EntityManager<DeliveryStatus>(transaction);
                    foreach (DeliveryStatus ds in Delstats)
                    {
                        ds.MessageID = Message.Id;
                        deleiveryEntity.Insert(ds);
                    }
                }
                EntityManager<Event> messageEvent = new EntityManager<Event>(transaction);
                // A Send event is queued for the new message with the string ConversationId,
                // inside the same transaction as the message.
                var standardEvent = new Event(Message.Id);
                standardEvent.Action = EventAction.Send;
                standardEvent.ConversationId = ConversationId;
                messageEvent.Insert(standardEvent);
                transaction.Commit();
                transaction.Close();
                // The return value is the event's Id after its insert. Any exception rolls back
                // every insert made so far, and -1 is returned.
                return standardEvent.Id;
            }
            catch (Exception ex)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return -1;
        }

        #endregion

        #region Message

        /// <summary>
        /// Insert Message
        /// </summary>
        /// <param name="message">Message</param>
        /// <returns>Boolean</returns>
        public static bool InsertMessage(Message message)
        {
            var recordInserted = false;

            if (message == null)
            {
                return recordInserted;
            }

            // Before the insert, the sender's MDN is turned into an Address key. An existing
            // address is reused by exact content, and an unknown one is inserted to obtain a new
            // Id.
            if (!string.IsNullOrWhiteSpace(message.SenderMDN))
            {
                // THIS IS A HACK THAT SHOULD HAVE BEEN FIXED IN THE PROTOCOL DRIVER
                if (message.SenderMDN == ";")
                {
                    message.SenderMDN = UserSettings.MDN;
                }

                var senderAddress = QueryManager.GetAddressByContent(message.SenderMDN);

                if (senderAddress == null)
                {
                    senderAddress = new Address();
                    senderAddress.Content = message.SenderMDN;

                    var recordAdded = InsertAddress(senderAddress);

                    // If the address insert fails, SenderId keeps whatever value it had, and the
                    // message is still inserted.
                    if (recordAdded)
                    {
                        message.SenderId = senderAddress.Id;
                    }
                }
                else
                {
                    message.SenderId = senderAddress.Id;
                }
            }

            try
            {
                using (var messageEntity = new EntityManager<Message>(EntityManager<Message>.ConnectionBehavior.KeepOpen))
                {
                    // The log line is built after Insert, so it reports Message.Id as it stands
                    // after the insert.
                    messageEntity.Insert(message);
                    var log = "Insert message from Sync  for Message UID: " + message.UID + " Message Id: " + message.Id + " Message Date: " + message.Date + " Message Status : " + message.Status.ToString();
                    Logger.Log(new LogEntry(log));
                }

                recordInserted = true;
            }
            catch (SQLiteException exception)
            {
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return recordInserted;
        }

        /// <summary>
        /// Update Message
        /// </summary>
        /// <param name="message">Message</param>
        /// <returns>Boolean</returns>
        public static bool UpdateMessage(Message message)
        {
            bool recordInserted = false;

            if (message == null)
            {
                return recordInserted;
            }

            // One of three keys is needed: the local Id, WELNEFENMessageId or UID.
            if (message.Id == 0 && string.IsNullOrWhiteSpace(message.WELNEFENMessageId) && message.UID == 0)
            {
                return recordInserted;
            }

            var parameters = new List<object>();
            var sb = new StringBuilder();
            try
            {
                // These eleven columns are always written. The parameters added below must stay in
                // the same order as the placeholders, because binding is positional. Enum values
                // are bound as ints.
                sb.Append("UPDATE [Message]");
                sb.Append(" SET ");
                sb.Append(" [LocalConversationID]=? ");
                sb.Append(",");
                sb.Append(" [Status]=? ");
                sb.Append(",");
                sb.Append(" [IsLocked]=? ");
                sb.Append(",");
                sb.Append(" [Type]=? ");
                sb.Append(",");
                sb.Append(" [IsRead]=? ");
                sb.Append(",");
                sb.Append(" [ContentEncoding]=? ");
                sb.Append(",");
                sb.Append(" [Source]=? ");
                sb.Append(",");
                sb.Append(" [IsDeleting]=? ");
                sb.Append(",");
                sb.Append(" [MMSType]=? ");
                sb.Append(",");
                sb.Append(" [DateTime]=? ");
                sb.Append(",");
                sb.Append(" [DeletedDate]=? ");

                parameters.Add(message.LocalConversationId);
                parameters.Add((int)message.Status);
                parameters.Add(message.IsLocked);
                parameters.Add((int)message.Type);
                parameters.Add(message.IsRead);
                parameters.Add(message.ContentEncoding);
                parameters.Add(message.Source);
                parameters.Add(message.IsDeleting);
                parameters.Add((int)message.MMSType);
                parameters.Add(message.Date);
                parameters.Add(message.DeletedDate);
                var log = "Update message for Message UID: " + message.UID + " Message Id: " + message.Id + " Message Date: " + message.Date + " Message Status : " + message.Status.ToString();
                Logger.Log(new LogEntry(log));

                // Size is written in both branches. The difference is Subject, which is cleared
                // for SMS and otherwise set to the message's Subject, or to an empty string when
                // that is null.
                if (message.Type == Enums.MessageType.SMS)
                {
                    sb.Append(",");
                    sb.Append(" [Size]=? ");
                    parameters.Add(message.Size);

                    sb.Append(",");
                    sb.Append(" [Subject]=? ");
                    parameters.Add("");
                }
                else
                {
                    sb.Append(",");
                    sb.Append(" [Size]=? ");
                    parameters.Add(message.Size);
                    sb.Append(",");
                    sb.Append(" [Subject]=? ");
                    if (message.Subject == null)
                    {
                        parameters.Add("");
                    }
                    else
                    {
                        parameters.Add(message.Subject);
                    }

                }

                // The following columns are written only when the object carries a value. A zero
                // UID, a Null priority, a negative StorageLocation or blank texts keep what is
                // stored.
                if (message.UID != 0)
                {
                    sb.Append(",");
                    sb.Append(" [UID]=? ");
                    parameters.Add(message.UID);
                }

                if (message.Priority != MessagePriority.Null)
                {
                    sb.Append(",");
                    sb.Append(" [Priority]=? ");
                    parameters.Add(message.Priority);
                }

                if (message.StorageLocation >= 0)
                {
                    sb.Append(",");
                    sb.Append(" [MessageBox]=? ");
                    parameters.Add((int)message.StorageLocation);
                }

                if (!string.IsNullOrWhiteSpace(message.Body))
                {
                    sb.Append(",");
                    sb.Append(" [Body]=? ");
                    parameters.Add(message.Body);
                }

                if (!string.IsNullOrWhiteSpace(message.FailureCause))
                {
                    sb.Append(",");
                    sb.Append(" [FailureCause]=? ");
                    parameters.Add(message.FailureCause);
                }

                if (!string.IsNullOrWhiteSpace(message.ErrorCode))
                {
                    sb.Append(",");
                    sb.Append(" [ErrorCode]=? ");
                    parameters.Add(message.ErrorCode);
                }

                if (!string.IsNullOrWhiteSpace(message.SubjectContent))
                {
                    sb.Append(",");
                    sb.Append(" [SubjectContentCharSet]=? ");
                    parameters.Add(message.SubjectContent);
                }

                // ReadReportRequested is written only when true, so this method can set it but not
                // clear it.
                if (message.IsReadReportRequested)
                {
                    sb.Append(",");
                    sb.Append(" [ReadReportRequested]=? ");
                    parameters.Add(message.IsReadReportRequested);
                }

                if (!string.IsNullOrWhiteSpace(message.LinkPreviewPath))
                {
                    sb.Append(",");
                    sb.Append(" [LinkPreviewPath]=? ");
                    parameters.Add(message.LinkPreviewPath);
                }

                // A known SenderId is written directly. Otherwise the sender is resolved from
                // SenderMDN as in InsertMessage, and [Sender] is written even if resolution left
                // SenderId at 0.
                if (message.SenderId > 0)
                {
                    sb.Append(",");
                    sb.Append(" [Sender]=? ");
                    parameters.Add(message.SenderId);
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(message.SenderMDN))
                    {
                        // THIS IS A HACK THAT SHOULD HAVE BEEN FIXED IN THE PROTOCOL DRIVER
                        if (message.SenderMDN == ";")
                        {
                            message.SenderMDN = UserSettings.MDN;
                        }

                        var senderAddress = QueryManager.GetAddressByContent(message.SenderMDN);

                        if (senderAddress == null)
                        {
                            senderAddress = new Address();
                            senderAddress.Content = message.SenderMDN;

                            var recordAdded = InsertAddress(senderAddress);

                            if (recordAdded)
                            {
                                message.SenderId = senderAddress.Id;
                            }
                        }
                        else
                        {
                            message.SenderId = senderAddress.Id;
                        }
                    }

                    sb.Append(",");
                    sb.Append(" [Sender]=? ");
                    parameters.Add(message.SenderId);
                }

                // Key precedence is the local Id, then WELNEFENMessageId, then UID. The WHERE
                // clause is appended last, so if query building throws midway the text has no
                // WHERE and the check below skips execution.
                if (message.Id > 0)
                {
                    sb.Append(" WHERE MessageId=? ");
                    parameters.Add(message.Id);
                }
                else if (!string.IsNullOrWhiteSpace(message.WELNEFENMessageId))
                {
                    sb.Append(" WHERE WELNEFENMessageId=? ");
                    parameters.Add(message.WELNEFENMessageId);
                }
                else if (message.Id == 0 && message.UID > 0)
                {
                    sb.Append(" WHERE UID=? ");
                    parameters.Add(message.UID);
                }
            }
            catch (Exception ex)
            {
                // Query-building errors go to ExceptionHandler at high priority rather than to the
                // log. Execution is still attempted afterwards with whatever was built.
                ExceptionHandler.HandleException(ex, "Error In Update Message Query generation.", WinWELNEFENCommon.Enums.ExceptionPriority.High);
            }
            try
            {
                var query = sb.ToString();

                // A query without WHERE would update every message, so it is not run and false is
                // returned.
                if (query.Contains("WHERE"))
                {
                    using (var messageEntity = new EntityManager<Message>(EntityManager<Message>.ConnectionBehavior.KeepOpen))
                    {
                        messageEntity.ExecuteNonQuery(query, parameters.ToArray());
                    }

                    recordInserted = true;
                }

            }
            catch (SQLiteException exception)
            {
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return recordInserted;
        }

        /// <summary>
        /// Update WELNEFENMessageId of a message and its delivery statuses
        /// </summary>
        /// <param name="messageID">Message Id</param>
        /// <param name="WELNEFENMessageId">WELNEFEN Message Id</param>
        /// <returns>Boolean</returns>
        public static bool UpdateWELNEFENMessageId(int messageID, string WELNEFENMessageId)
        {
            bool recordUpdated = false;

            // The new server id is written to the message, then copied onto its delivery statuses
            // by local MessageId. Two managers are used with no shared transaction, and the result
            // is true only when neither statement throws.
            string query = "UPDATE [Message] SET [WELNEFENMessageId] = ? WHERE MessageId=?;";

            try
            {
                using (var messageEntity = new EntityManager<Message>(EntityManager<Message>.ConnectionBehavior.KeepOpen))
                {
                    messageEntity.ExecuteNonQuery(query, WELNEFENMessageId,messageID);
                }

                using (var dilvStatusEntity = new EntityManager<DeliveryStatus>(EntityManager<DeliveryStatus>.ConnectionBehavior.KeepOpen))
                {
                    var queryDS = "UPDATE [DeliveryStatus] SET [WELNEFENMessageId] = ? WHERE MessageId=?;";
                    dilvStatusEntity.ExecuteNonQuery(queryDS, WELNEFENMessageId, messageID);
                }

                recordUpdated = true;
            }
            catch (SQLiteException exception)
            {
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return recordUpdated;
        }

        /// <summary>
        /// Update Message timestamp
        /// </summary>
        /// <param name="uid">Message UID</param>
        /// <param name="timeStamp">Timestamp</param>
        /// <returns>Boolean</returns>
        public static bool UpdateTimestamp(int uid,DateTime timeStamp)
        {
            bool recordUpdated = false;

            // Rows are matched by UID, not by the local Id, so every message with that UID gets
            // the new DateTime.
            string query = "UPDATE [Message] SET [DateTime] = ? WHERE UID=?;";

            try
            {
                using (var messageEntity = new EntityManager<Message>(EntityManager<Message>.ConnectionBehavior.KeepOpen))
                {
                    messageEntity.ExecuteNonQuery(query, timeStamp, uid);
                }
                    
                recordUpdated = true;
            }
            catch (SQLiteException exception)
            {
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return recordUpdated;
        }
		
		/// <summary>
        /// Delete Message
        /// </summary>
        /// <param name="message">Message</param>
        /// <returns>Boolean value</returns>
        public static bool DeleteMessage(Message message)
        {
            if (message == null)
            {
                return false;
            }

            var recordDeleted = false;
            var query = string.Empty;
            var parameters = new List<object>();
            List<Attachment> attachments = null;

            // The key is picked by precedence: the local Id, then UID when Id is exactly 0, then
            // WELNEFENMessageId. The attachments are fetched with the same key before any
            // deletion, because their paths are needed for file cleanup.
            if (message.Id > 0)
            {
                query = "DELETE FROM [Message] WHERE MessageId=?;";
                parameters.Add(message.Id);
                attachments = QueryManager.GetAttachmentByMessageId(message.Id);
            }
            else if (message.Id == 0 && message.UID > 0)
            {
                query = "DELETE FROM [Message] WHERE UID=?;";
                parameters.Add(message.UID);
                attachments = QueryManager.GetAttachmentByMessageUId(message.UID);
            }
            else if (!string.IsNullOrWhiteSpace(message.WELNEFENMessageId))
            {
                query = "DELETE FROM [Message] WHERE WELNEFENMessageId=?;";
                parameters.Add(message.WELNEFENMessageId);
                attachments = QueryManager.GetAttachmentByWELNEFENMessageId(message.WELNEFENMessageId);
            }
            else
            {
                return recordDeleted;
            }

            try
            {
                if (!string.IsNullOrWhiteSpace(query))
                {
                    using (EntityManager<Message> entity = new EntityManager<Message>(EntityManager<Message>.ConnectionBehavior.KeepOpen))
                    {
                        // The attachment rows and the message row are deleted in one transaction
                        // on this manager. Each attachment delete handles its own errors, so the
                        // message row is still deleted if one of them fails.
                        entity.BeginTransaction();
                        if (attachments != null)
                        {
                            foreach (var attachment in attachments)
                            {
                                DeleteAttachment(attachment, entity);
                            }
                        }
                        entity.ExecuteNonQuery(query, parameters.ToArray());
                        entity.CommitTransaction();
                        recordDeleted = true;
                    }
                }
            }
            catch (SQLiteException exception)
            {
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
            }
            catch (Exception e)
            {
                Logger.Log(new LogEntry(e.Message + e.StackTrace));
            }

            return recordDeleted;
        }

        /// <summary>
        /// Delete Messages
        /// </summary>
        /// <param name="ConversationId">Conversation Id</param>
        /// <returns>Boolean value</returns>
        public static bool DeleteMessageByConversation(int ConversationId)
        {
            var recordDeleted = false;

            // The messages are loaded on a manager that is closed before deletion starts. Each
            // message is then removed through DeleteMessage, in its own transaction. One failure
            // does not stop the loop; it only turns the result false. Example: of three messages
            // the second fails, so the first and third are gone and false is returned. A
            // conversation with no messages also returns false.
            if (ConversationId > 0)
            {
                try
                {
                    List<Message> messages = null;

                    using (EntityManager<Message> entity = new EntityManager<Message>(EntityManager<Message>.ConnectionBehavior.KeepOpen))
                    {
                        messages = entity.GetAllWhere(x => x.LocalConversationId == ConversationId);
                    }

                    if (messages != null && messages.Count > 0)
                    {
                        recordDeleted = true;

                        foreach (var message in messages)
                        {
                            if (!DeleteMessage(message))
                            {
                                recordDeleted = false;
                            }
                        }
                    }
                }
                catch (SQLiteException sex)
                {
                    ExceptionHandler.HandleException(sex, "Error while deleting Messages.", WinWELNEFENCommon.Enums.ExceptionPriority.High);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, "Error while deleting Messages.", WinWELNEFENCommon.Enums.ExceptionPriority.High);
                }
            }

            return recordDeleted;
        }

        public static void DeleteMessagesDeletedFiveDaysbefore()
        {
            var query = string.Empty;

            try
            {
                using (EntityManager<Message> entity = new EntityManager<Message>(EntityManager<Message>.ConnectionBehavior.KeepOpen))
                {
                    // Messages flagged IsDeleting = 1 are purged when their DeletedDate lies more
                    // than six days before now. Example: run on day 10 at noon, the cutoff is day
                    // 4 at noon, so a message flagged on day 3 is removed and one flagged on day 5
                    // stays. Errors go to ExceptionHandler, and nothing is returned.
                    var cutoffDate = DateTime.Now.AddDays(-6);
                    query = "Delete from Message WHERE IsDeleting= 1 and DeletedDate < ?;";
                    entity.ExecuteNonQuery(query, cutoffDate, null);
                }
            }
            catch (SQLiteException sex)
            {
                ExceptionHandler.HandleException(sex, "Error while deleting Messages.", WinWELNEFENCommon.Enums.ExceptionPriority.High);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Error while deleting Messages.", WinWELNEFENCommon.Enums.ExceptionPriority.High);
            }
        }

        /// <summary>
        /// To check whether message with WELNEFENMessageId exsits
        /// </summary>
        /// <param name="WELNEFENMessageID">WELNEFENMessageID</param>
        /// <returns>bool value</returns>
        private static bool IsMessageExsits(string WELNEFENMessageID)
        {
            // Looks for a message with this server id. A blank id or a failed lookup reports
            // false, which SaveMessage treats as a new message.
            var exists = false;

            if (string.IsNullOrWhiteSpace(WELNEFENMessageID))
            {
                return exists;
            }

            try
            {
                using (var entity = new EntityManager<Message>(EntityManager<Message>.ConnectionBehavior.KeepOpen))
                {
                    var data = entity.GetOne(x => x.WELNEFENMessageId == WELNEFENMessageID);

                    if (data != null)
                    {
                        exists = true;
                    }
                }
            }
            catch (SQLiteException exception)
            {
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return exists;
        }

        /// <summary>
        /// Save Message
        /// </summary>
        /// <param name="message">Message</param>
        /// <returns>bool</returns>
        public static bool SaveMessage(Message message)
        {
            if (message == null)
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(message.ConversationId))
            {
                // LocalConversationId is refreshed from the string ConversationId on every save,
                // overwriting whatever the object held.
                message.LocalConversationId = QueryManager.GetConversationLocalIDByConversationID(message.ConversationId);
            }

            // No local Id and no server id means an insert. A server id decides by existence: a
            // known message is updated and an unknown one is inserted, even when a local Id is
            // set. A local Id without a server id means an update.
            if (message.Id == 0 && string.IsNullOrWhiteSpace(message.WELNEFENMessageId))
            {
                return InsertMessage(message);
            }
            else if (!string.IsNullOrWhiteSpace(message.WELNEFENMessageId))
            {
                if (IsMessageExsits(message.WELNEFENMessageId))
                {
                    var log = "From Save message  for Message UID: " + message.UID + " Message Id: " + message.Id + " Message Date: " + message.Date + " Message Status : " + message.Status.ToString();
                    Logger.Log(new LogEntry(log));
                    return UpdateMessage(message);
                }
                else
                {
                    var log = "From Save message  for Message UID: " + message.UID + " Message Id: " + message.Id + " Message Date: " + message.Date + " Message Status : " + message.Status.ToString();
                    Logger.Log(new LogEntry(log));
                    return InsertMessage(message);
                }
            }
            else
            {
                var log = "From Save message  for Message UID: " + message.UID + " Message Id: " + message.Id + " Message Date: " + message.Date + " Message Status : " + message.Status.ToString();
                Logger.Log(new LogEntry(log));
                return UpdateMessage(message);
            }
        }

        /// <summary>
        /// Sets Message Deleted Flag
        /// </summary>
        /// <param name="messageId">Message Id</param>
        /// <returns>Boolean Value</returns>
        public static bool SetMessageDeleteFlag(int messageId, bool isDelete)
        {
            var query = string.Empty;

            // Setting the flag also stamps DeletedDate with the current local time, which
            // DeleteMessagesDeletedFiveDaysbefore compares against. Clearing the flag leaves
            // DeletedDate as stored.
            if (isDelete)
            {
                query = "UPDATE [Message] SET [IsDeleting] = ? , DeletedDate= ?  WHERE MessageId=? ;";
            }
            else
            {
                query = "UPDATE [Message] SET [IsDeleting] = ? WHERE MessageId=? ;";
            }


            bool isSuccessFull = false;

            try
            {
                using (var entity = new EntityManager<Conversation>(EntityManager<Conversation>.ConnectionBehavior.KeepOpen))
                {
                    // The single UPDATE runs inside a transaction, and the arguments must match
                    // the chosen query text: three values when setting the flag, two when clearing
                    // it.
                    entity.BeginTransaction();
                    if (isDelete)
                    {
                        entity.ExecuteNonQuery(query, isDelete, DateTime.Now, messageId);
                    }
                    else
                    {
                        entity.ExecuteNonQuery(query, isDelete, messageId);
                    }
                    entity.CommitTransaction();
                    isSuccessFull = true;
                }
            }
            catch (SQLiteException exception)
            {
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
            }
            catch (Exception exception)
            {
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
            }

            return isSuccessFull;
        }

        #endregion

        #region Settings

        /// <summary>
        /// Save Setting
        /// </summary>
        /// <param name="settings">Setting</param>
        /// <returns>Boolean value</returns>
        public static bool SaveSettings(Models.Settings settings)
        {
            bool recordSaved = false;

            if (settings == null)
            {
                return recordSaved;
            }

            // Settings are keyed by Key. A blank key counts as not existing and goes to
            // InsertSettings.
            var exsits = IsSettingsExisits(settings.Key);

            if (exsits)
            {
                recordSaved = UpdateSettings(settings);
            }
            else
            {
                recordSaved = InsertSettings(settings);
            }

            return recordSaved;
        }

        /// <summary>
        /// Insert a Setting
        /// </summary>
        /// <param name="settings">Setting</param>
        /// <returns></returns>
        public static bool InsertSettings(Models.Settings settings)
        {
            var recordInserted = false;

            if (settings == null)
            {
                return recordInserted;
            }

            // The setting is rejected only when both Key and Value are blank, so a setting with a
            // value but a blank key can still be inserted. A blank Value is stored as an empty
            // string.
            if (string.IsNullOrWhiteSpace(settings.Key) && string.IsNullOrWhiteSpace(settings.Value))
            {
                return recordInserted;
            }

            try
            {
                if (string.IsNullOrWhiteSpace(settings.Value))
                {
                    settings.Value = "";
                }

                using (var entity = new EntityManager<Models.Settings>(EntityManager<Models.Settings>.ConnectionBehavior.KeepOpen))
                {
                    entity.Insert(settings);
                }

                recordInserted = true;
            }
            catch (SQLiteException sex)
            {
                Logger.Log(new LogEntry(sex.Message + sex.StackTrace));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return recordInserted;
        }

        /// <summary>
        /// Updates a Setting
        /// </summary>
        /// <param name="settings">Setting</param>
        /// <returns>Boolean</returns>
        public static bool UpdateSettings(Models.Settings settings)
        {
            if (settings == null)
            {
                return false;
            }

            // A non-blank Key is required. The row to change is left to EntityManager.Update,
            // working from the object itself.
            if (string.IsNullOrWhiteSpace(settings.Key))
            {
                return false;
            }

            var recordUpdated = false;

            try
            {
                using (var entity = new EntityManager<Models.Settings>(EntityManager<Models.Settings>.ConnectionBehavior.KeepOpen))
                {
                    entity.Update(settings);
                }

                recordUpdated = true;
            }
            catch (SQLiteException sex)
            {
                Logger.Log(new LogEntry(sex.Message + sex.StackTrace));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return recordUpdated;
        }

        /// <summary>
        /// Deletes a Setting
        /// </summary>
        /// <param name="settings">Setting</param>
        /// <returns>Boolean</returns>
        public static bool DeleteSettings(Models.Settings settings)
        {
            bool recordDeleted = false;

            if (settings == null)
            {
                return recordDeleted;
            }

            // A non-blank Key is required. The row is removed through the entity's Delete, and
            // success means no exception was thrown.
            if (string.IsNullOrWhiteSpace(settings.Key))
            {
                return recordDeleted;
            }

            try
            {
                using (var entity = new EntityManager<Models.Settings>(EntityManager<Models.Settings>.ConnectionBehavior.KeepOpen))
                {
                    entity.Delete(settings);
                }

                recordDeleted = true;
            }
            catch (SQLiteException sex)
            {
                Logger.Log(new LogEntry(sex.Message + sex.StackTrace));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return recordDeleted;
        }

        /// <summary>
        /// Check whether Setting already Exsits
        /// </summary>
        /// <param name="key">Setting Key</param>
        /// <returns></returns>
        public static bool IsSettingsExisits(string key)
        {
            var exists = false;

            // The key must match exactly. Blank keys and lookup errors both give false, which
            // sends SaveSettings to an insert.
            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }

            try
            {
                using (var entity = new EntityManager<Models.Settings>(EntityManager<Models.Settings>.ConnectionBehavior.KeepOpen))
                {
                    var setting = entity.GetOne(x => x.Key == key);

                    if (setting != null)
                    {
                        exists = true;
                    }
                }
            }
            catch (SQLiteException exception)
            {
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return exists;

        }

        #endregion

        #region Sync Status

        /// <summary>
        /// Insert a Sync Status
        /// </summary>
        /// <param name="syncStatus">Sync Status</param>
        /// <returns>Boolean value</returns>
        public static bool InsertSyncStatus(SyncStatus syncStatus)
        {
            // There is no existence check here. SaveSyncStatus is the path that inserts only when
            // the table is empty.
            var recordInserted = false;

            if (syncStatus == null)
            {
                return recordInserted;
            }

            try
            {
                using (var entity = new EntityManager<SyncStatus>(EntityManager<SyncStatus>.ConnectionBehavior.KeepOpen))
                {
                    entity.Insert(syncStatus);
                }

                recordInserted = true;
            }
            catch (SQLiteException sex)
            {
                Logger.Log(new LogEntry(sex.Message + sex.StackTrace));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return recordInserted;
        }

        /// <summary>
        /// Updates a Sync Status
        /// </summary>
        /// <param name="syncStatus">Sync Status</param>
        /// <returns>Boolean</returns>
        public static bool UpdateSyncStatus(SyncStatus syncStatus)
        {
            bool recordUpdated = false;

            if (syncStatus == null)
            {
                return recordUpdated;
            }

            // The statement has no WHERE, so all four columns are overwritten on every row; the
            // table is used as a single-row record. Unlike UpdateModSequence, this write can lower
            // ModSequence.
            var query = "UPDATE [SyncStatus] SET [FullSyncBeginTime] = ? ,[FullSyncEndTime] = ?,[FullSyncDone] = ?,[ModSequence] = ?;";

            try
            {
                var parameters = new List<object>();
                parameters.Add(syncStatus.FullSyncBeginTime);
                parameters.Add(syncStatus.FullSyncEndTime);
                parameters.Add(syncStatus.IsFullSyncDone);
                parameters.Add(syncStatus.ModSequence);

                using (var entity = new EntityManager<SyncStatus>(EntityManager<SyncStatus>.ConnectionBehavior.KeepOpen))
                {
                    entity.ExecuteNonQuery(query, parameters.ToArray());
                }

                recordUpdated = true;
            }
            catch (SQLiteException sex)
            {
                Logger.Log(new LogEntry(sex.Message + sex.StackTrace));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return recordUpdated;
        }

        /// <summary>
        /// Deletes a Sync Status
        /// </summary>
        /// <returns>Boolean</returns>
        public static bool DeleteSyncStatus()
        {
            bool recordDeleted = false;

            // Clears the whole table, so the next SaveSyncStatus inserts a fresh row.
            var query = "DELETE FROM  [SyncStatus]";

            try
            {
                using (var entity = new EntityManager<SyncStatus>(EntityManager<SyncStatus>.ConnectionBehavior.KeepOpen))
                {
                    entity.ExecuteNonQuery(query);
                }

                recordDeleted = true;
            }
            catch (SQLiteException sex)
            {
                Logger.Log(new LogEntry(sex.Message + sex.StackTrace));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return recordDeleted;
        }

        /// <summary>
        /// Check Sync Status exists
        /// </summary>
        /// <returns>Boolean</returns>
        public static bool IsSyncStatusExists()
        {
            bool recordExists = false;

            try
            {
                using (var entity = new EntityManager<SyncStatus>(EntityManager<SyncStatus>.ConnectionBehavior.KeepOpen))
                {
                    // All rows are loaded only to test whether any exist. An exception reports
                    // false, which SaveSyncStatus turns into an insert.
                    var data = entity.GetAll();

                    if (data.Count > 0)
                    {
                        recordExists = true;
                    }
                }
            }
            catch (SQLiteException sex)
            {
                Logger.Log(new LogEntry(sex.Message + sex.StackTrace));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return recordExists;
        }

        /// <summary>
        /// Save Sync Status
        /// </summary>
        /// <param name="syncStatus">Sync Status</param>
        /// <returns>Boolean</returns>
        public static bool SaveSyncStatus(SyncStatus syncStatus)
        {
            bool recordSaved = false;

            if (syncStatus == null)
            {
                return recordSaved;
            }

            // Any existing row leads to the unconditional UpdateSyncStatus; an empty table leads
            // to an insert.
            var exsits = IsSyncStatusExists();

            if (exsits)
            {
                recordSaved = UpdateSyncStatus(syncStatus);
            }
            else
            {
                recordSaved = InsertSyncStatus(syncStatus);
            }

            return recordSaved;
        }

        /// <summary>
        /// Updates a ModSequence number only if the incoming Highest Mod Sequence is greater than the existing one.
        /// </summary>
        /// <param name="modSequence">ModSequence number</param>
        /// <returns>Boolean</returns>
        public static bool UpdateModSequence(long modSequence)
        {
            bool recordUpdated = false;

            try
            {
                // The guard in the WHERE clause lets the value rise or stay the same, never fall,
                // and also fills a NULL column. Example: a stored 900 becomes 1000 for input 1000
                // and stays 900 for input 800. True means only that no exception occurred, not
                // that a row changed.
                string query = "UPDATE [SyncStatus] SET [ModSequence] = ? WHERE [ModSequence] <= ? OR [ModSequence] IS NULL";

                using (var entity = new EntityManager<SyncStatus>(EntityManager<SyncStatus>.ConnectionBehavior.KeepOpen))
                {
                    entity.ExecuteNonQuery(query, modSequence, modSequence);
                }

                recordUpdated = true;
            }
            catch (SQLiteException sex)
            {
                Logger.Log(new LogEntry(sex.Message + sex.StackTrace));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return recordUpdated;
        }

        public static bool UpdateModSequence(long modSequence, long secondaryModSequence)
        {
            bool recordUpdated = false;

            try
            {
                // Both sequence columns follow the single-value overload's rule, each
                // independently, and both are written under one transaction.
                string query = "UPDATE [SyncStatus] SET [ModSequence] = ? WHERE [ModSequence] <= ? OR [ModSequence] IS NULL";
                string query2 = "UPDATE [SyncStatus] SET [SecondaryModSequence] = ? WHERE [SecondaryModSequence] <= ? OR [SecondaryModSequence] IS NULL";

                using (var entity = new EntityManager<SyncStatus>(EntityManager<SyncStatus>.ConnectionBehavior.KeepOpen))
                {
                    try
                    {
                        entity.BeginTransaction();

                        int result1 = entity.ExecuteNonQuery(query, modSequence, modSequence);
                        int result2 = entity.ExecuteNonQuery(query2, secondaryModSequence, secondaryModSequence);

                        // The results are tested only for being non-negative, so a statement that
                        // matched no row still counts as success. Example: stored 900 and 40,
                        // called with 1000 and 30, commits ModSequence 1000 while
                        // SecondaryModSequence stays 40.
                        if (result1 >= 0 && result2 >= 0)
                        {
                            entity.CommitTransaction();
                            recordUpdated = true;
                        }
                        else
                        {
                            entity.RollbackTransaction();
                        }
                    }
                    catch (SQLiteException sex)
                    {
                        // Errors inside the transaction roll it back before they are logged. The
                        // outer handlers catch failures in creating or disposing the manager
                        // itself.
                        entity.RollbackTransaction();
                        Logger.Log(new LogEntry(sex.Message + sex.StackTrace));
                    }
                    catch (Exception ex)
                    {
                        entity.RollbackTransaction();
                        Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                    }
                }
            }
            catch (SQLiteException sex)
            {
                Logger.Log(new LogEntry(sex.Message + sex.StackTrace));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return recordUpdated;
        }

        /// <summary>
        /// To check whether Sync Snapshot with the conversation id exsits
        /// </summary>
        /// <param name="ConversationID">conversation id</param>
        /// <returns>bool value</returns>
        public static bool IsSyncSnapshotExists(string ConversationID)
        {
            // A snapshot is keyed by the string ConversationID, and lookup errors report false.
            bool exists = false;

            try
            {
                using (var entity = new EntityManager<SyncSnapshot>(EntityManager<SyncSnapshot>.ConnectionBehavior.KeepOpen))
                {
                    var data = entity.GetOne(x => x.ConversationID == ConversationID);

                    if (data != null)
                    {
                        exists = true;
                    }
                }
            }
            catch (SQLiteException exception)
            {
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return exists;
        }

        /// <summary>
        /// Save Sync status for a conversation
        /// </summary>
        /// <param name="ConversationID">conversation id</param>
        ///  <param name="MaxUID">A sync was made from this high point</param>
        /// <param name="MinUID">A sync was made till this low point</param>
        /// <returns>Boolean</returns>
        private static bool SaveSyncSnapshot(string ConversationID, long MaxUID, long MinUID, EntityManager<Event> existingEntity = null)
        {
            bool recordSaved = false;

            var query = "";
            // The existence check runs on its own manager, outside any transaction held by
            // existingEntity. It chooses between an INSERT and an UPDATE keyed by ConversationID.
            var exisits = IsSyncSnapshotExists(ConversationID);

            if (!exisits)
            {
                query = "INSERT INTO [SyncSnapshot] ([ConversationID],[MaxUID],[MinUID]) Values (?,?,?)";
            }
            else
            {
                // The UPDATE binds ConversationID twice, once as the value and once in WHERE, so
                // it takes four arguments against the INSERT's three.
                query = "UPDATE [SyncSnapshot] SET [ConversationID] = ?, [MaxUID] = ?, [MinUID] = ? WHERE [ConversationID]=?;";
            }

            try
            {
                //Using single entity object to reduce the loading time
                if (existingEntity != null)
                {
                    // BatchSaveEvents passes its Event manager here, so the snapshot row is
                    // written in the same transaction as the events. Without a manager, one of its
                    // own is opened and disposed.
                    if (!exisits)
                    {
                        existingEntity.ExecuteNonQuery(query, ConversationID, MaxUID, MinUID);
                    }
                    else
                    {
                        existingEntity.ExecuteNonQuery(query, ConversationID, MaxUID, MinUID, ConversationID);
                    }
                }
                else
                {
                    using (var entity = new EntityManager<SyncSnapshot>(EntityManager<SyncSnapshot>.ConnectionBehavior.KeepOpen))
                    {
                        if (!exisits)
                        {
                            entity.ExecuteNonQuery(query, ConversationID, MaxUID, MinUID);
                        }
                        else
                        {
                            entity.ExecuteNonQuery(query, ConversationID, MaxUID, MinUID, ConversationID);
                        }
                    }
                }

                recordSaved = true;
            }
            catch (SQLiteException sex)
            {
                Logger.Log(new LogEntry(sex.Message + sex.StackTrace));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return recordSaved;
        }

        #endregion
        #region Contact Group

        /// <summary>
        /// Delete Contact Group
        /// </summary>
        /// <param name="contactGroup">Contact Group</param>
        /// <returns></returns>
        public static bool DeleteContactGroup(ContactGroup contactGroup)
        {
            if (contactGroup == null)
            {
                return false;
            }

            if (contactGroup.Id <= 0)
            {
                return false;
            }

            var recordDeleted = false;

            try
            {
                using (var entity = new EntityManager<ContactGroup>(EntityManager<ContactGroup>.ConnectionBehavior.KeepOpen))
                {
                    // The group and its ContactGroup_Address links are removed in one transaction,
                    // while the member addresses themselves remain.
                    entity.BeginTransaction();
                    entity.Delete(contactGroup);
                    entity.ExecuteNonQuery("Delete from ContactGroup_Address where ContactGroupId=?", contactGroup.Id);
                    entity.CommitTransaction();
                }

                recordDeleted = true;
            }
            catch (Exception ex)
            {
                // Errors in the group methods go to ExceptionHandler at high priority with an
                // empty message, not to the log.
                ExceptionHandler.HandleException(ex, "", WinWELNEFENCommon.Enums.ExceptionPriority.High);
            }

            return recordDeleted;
        }
        /// <summary>
        /// Save Contact Group
        /// </summary>
        /// <param name="contactGroup">Contact Group</param>
        /// <returns></returns>
        public static bool SaveContactGroup(ContactGroup contactGroup)
        {
            if (contactGroup == null)
            {
                return false;
            }

            // A non-blank Name is required, and a blank picture path is stored as an empty string.
            // This method only inserts; existing groups are changed through UpdateContactGroup.
            if (string.IsNullOrWhiteSpace(contactGroup.Name))
            {
                return false;
            }

            var recordInserted = false;

            try
            {
                if (string.IsNullOrWhiteSpace(contactGroup.GroupPicturePath))
                {
                    contactGroup.GroupPicturePath = "";
                }

                using (var contactEntity = new EntityManager<ContactGroup>(EntityManager<ContactGroup>.ConnectionBehavior.KeepOpen))
                {
                    contactEntity.Insert(contactGroup);
                }

                recordInserted = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "", WinWELNEFENCommon.Enums.ExceptionPriority.High);
            }

            return recordInserted;
        }

        /// <summary>
        /// Update Contact Group
        /// </summary>
        /// <param name="contactGroup">Contact Group</param>
        /// <returns>boolean</returns>
        public static bool UpdateContactGroup(ContactGroup contactGroup)
        {
            if (contactGroup == null)
            {
                return false;
            }

            var recordUpdated = false;
            var hasCondition = false;
            var parameters = new List<object>();
            var queryBuilder = new StringBuilder();

            queryBuilder.Append("UPDATE [ContactGroup]");
            queryBuilder.Append(" SET ");
            // Name is always written, but GroupPicturePath only when it is non-blank, so a picture
            // cannot be cleared here. The Id is bound as a string, as in UpdateContact, and the
            // statement runs only for a positive Id.
            queryBuilder.Append(" [Name]=? ");
            parameters.Add(Convert.ToString(contactGroup.Name));

            if (!string.IsNullOrWhiteSpace(contactGroup.GroupPicturePath))
            {
                queryBuilder.Append(",");
                queryBuilder.Append(" [GroupPicturePath]=? ");
                parameters.Add(Convert.ToString(contactGroup.GroupPicturePath));
            }

            if (contactGroup.Id > 0)
            {
                queryBuilder.Append(" WHERE ContactGroupId=? ");
                parameters.Add(Convert.ToString(contactGroup.Id));
                hasCondition = true;
            }

            var query = queryBuilder.ToString();

            if (!string.IsNullOrWhiteSpace(query))
            {
                if (hasCondition)
                {
                    try
                    {
                        using (var entity = new EntityManager<Contact>(EntityManager<Contact>.ConnectionBehavior.KeepOpen))
                        {
                            entity.ExecuteNonQuery(query, parameters.ToArray());
                        }

                        recordUpdated = true;
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException(ex, "", WinWELNEFENCommon.Enums.ExceptionPriority.High);
                    }
                }

            }

            return recordUpdated;
        }
        /// <summary>
        /// Get the GroupId by Group Name
        /// </summary>
        /// <param name="groupName">Group Name</param>
        /// <returns></returns>
        public static int GetGroupIdByName(string groupName)
        {
            // Returns the Id of the group with exactly this name, or 0 when none matches or the
            // lookup fails.
            var groupId = 0;

            try
            {
                using (var entity = new EntityManager<ContactGroup>(EntityManager<ContactGroup>.ConnectionBehavior.KeepOpen))
                {
                    var data = entity.GetOne(x => x.Name == groupName);

                    if (data != null)
                    {
                        groupId = data.Id;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "", WinWELNEFENCommon.Enums.ExceptionPriority.High);
            }

            return groupId;
        }

        /// <summary>
        /// Check whether Goup Name Exists in the system
        /// </summary>
        /// <param name="groupName">Group Name</param>
        /// <returns></returns>
        public static bool IsGroupExists(string groupName)
        {
            // Matches the group name exactly. A lookup error is handled and reported as not
            // existing.
            bool exists = false;

            try
            {
                using (var entity = new EntityManager<ContactGroup>(EntityManager<ContactGroup>.ConnectionBehavior.KeepOpen))
                {
                    var group = entity.GetOne(x => x.Name == groupName);

                    if (group != null)
                    {
                        exists = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "", WinWELNEFENCommon.Enums.ExceptionPriority.High);
            }

            return exists;

        }
        /// <summary>
        /// Insert Contact Group_Address
        /// </summary>
        /// <param name="contactGroupId">Contact Group Id</param>
        /// <param name="addressId">Address Id</param>
        /// <returns></returns>
        public static bool InsertContactGroup_Address(int contactGroupId, int addressId)
        {
            if (contactGroupId == 0 || addressId == 0)
            {
                return false;
            }

            bool recordInserted = false;

            try
            {
                // The pair is inserted only when it is not already present. False is returned for
                // a 0 key, an existing pair or a failure, so false alone does not signal an error.
                var isExists = IsContactGroup_AddressExists(contactGroupId, addressId);

                if (!isExists)
                {
                    var contactGroupAddress = new ContactGroupAddress
                    {
                        ContactGroupId = contactGroupId,
                        AddressId = addressId
                    };

                    using (var entity = new EntityManager<ContactGroupAddress>(EntityManager<ContactGroupAddress>.ConnectionBehavior.KeepOpen))
                    {
                        entity.Insert(contactGroupAddress);
                    }

                    recordInserted = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "", WinWELNEFENCommon.Enums.ExceptionPriority.High);
            }

            return recordInserted;
        }

        /// <summary>
        /// Check whether Contact Group_Address already Exsits
        /// </summary>
        /// <param name="contactGroupId">Contact Group Id</param>
        /// <param name="addressId">Address Id</param>
        /// <returns></returns>
        internal static bool IsContactGroup_AddressExists(int contactGroupId, int addressId)
        {
            //return if already both or any one of the value is empty
            if (contactGroupId == 0 || addressId == 0)
            {
                return false;
            }

            // Lookup errors are reported as not present, so InsertContactGroup_Address would then
            // attempt the insert.
            bool exists = false;

            try
            {
                using (var entity = new EntityManager<ContactGroupAddress>(EntityManager<ContactGroupAddress>.ConnectionBehavior.KeepOpen))
                {
                    //retrive the ContactGroupAddress record from the database
                    var data = entity.GetOne(x => x.ContactGroupId == contactGroupId && x.AddressId == addressId);

                    if (data != null)
                    {
                        exists = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "", WinWELNEFENCommon.Enums.ExceptionPriority.High);
            }

            return exists;
        }

        #endregion
        #region Delivery Status

        /// <summary>
        /// Save Delivery Statuses
        /// </summary>
        /// <param name="deliveryStatuses">Delivery Statuses</param>
        /// <returns>Boolean</returns>
        public static bool SaveDeliveryStatuses(List<DeliveryStatus> deliveryStatuses)
        {
            // Every status is saved even after one fails, and the result is true only if all saves
            // succeed; an empty list gives true. A null list is not checked, so the foreach throws
            // NullReferenceException to the caller.
            bool isSuccess = true;
            foreach (DeliveryStatus dlstat in deliveryStatuses)
            {
                var isSucessfullSave = SaveDeliveryStatus(dlstat);

                if (!isSucessfullSave)
                    isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Save Delivery Status
        /// </summary>
        /// <param name="deliveryStatus">Delivery Status</param>
        /// <returns>Boolean</returns>
        public static bool SaveDeliveryStatus(DeliveryStatus deliveryStatus)
        {
            var recordSaved = false;
            DeliveryStatus deleiveryStatus = null;
            // An existing status for one recipient MDN is searched under one message key, tried in
            // order: server WELNEFENMessageId, local MessageID, then MessageUID. Without an MDN no
            // lookup happens and the status is inserted. Example: a blank server id, MessageID 10
            // and an MDN use the MessageID lookup. A null argument throws here.
            if (!string.IsNullOrEmpty(deliveryStatus.WELNEFENMessageId) && !string.IsNullOrEmpty(deliveryStatus.MDN))
            {
                deleiveryStatus = QueryManager.GetDeliveryStatusForMDN(deliveryStatus.WELNEFENMessageId, deliveryStatus.MDN);
            }
            else if (deliveryStatus.MessageID > 0 && !string.IsNullOrEmpty(deliveryStatus.MDN))
            {
                deleiveryStatus = QueryManager.GetDeliveryStatusForMDNbyMessageid(deliveryStatus.MessageID, deliveryStatus.MDN);
            }
            else if (deliveryStatus.MessageUID > 0 && !string.IsNullOrEmpty(deliveryStatus.MDN))
            {
                deleiveryStatus = QueryManager.GetDeliveryStatusForMDNByMessageUID(deliveryStatus.MessageUID, deliveryStatus.MDN);
            }

            if (deleiveryStatus != null)
            {
                // Copying the found Id onto the incoming object makes EntityManager.Update target
                // that existing row.
                deliveryStatus.Id = deleiveryStatus.Id;

                recordSaved = UpdateDeliveryStatus(deliveryStatus);
            }
            else
            {
                recordSaved = InsertDeliveryStatus(deliveryStatus);
            }

            return recordSaved;
        }

        /// <summary>
        /// Insert a Delivery Status
        /// </summary>
        /// <param name="deliveryStatus">Delivery Status</param>
        /// <returns>boolean</returns>
        public static bool InsertDeliveryStatus(DeliveryStatus deliveryStatus)
        {
            var recordInserted = false;

            try
            {
                // There is no validation and no duplicate check. Success means the insert did not
                // throw; SaveDeliveryStatus is the path that looks for an existing row first.
                using (var deleiveryStatusEntity = new EntityManager<DeliveryStatus>(EntityManager<DeliveryStatus>.ConnectionBehavior.KeepOpen))
                {
                    deleiveryStatusEntity.Insert(deliveryStatus);

                    recordInserted = true;
                }
            }
            catch (SQLiteException exception)
            {
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return recordInserted;
        }

        /// <summary>
        /// Updates a DeliveryStatus
        /// </summary>
        /// <param name="deliveryStatus">DeliveryStatus</param>
        /// <returns>boolean</returns>
        public static bool UpdateDeliveryStatus(DeliveryStatus deliveryStatus)
        {
            var recordUpdated = false;

            try
            {
                using (var deleiveryStatusEntity = new EntityManager<DeliveryStatus>(EntityManager<DeliveryStatus>.ConnectionBehavior.KeepOpen))
                {

                    deleiveryStatusEntity.Update(deliveryStatus);

                    recordUpdated = true;
                }
            }
            catch (SQLiteException exception)
            {
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return recordUpdated;
        }

        /// <summary>
        /// Updates the status of a DeliveryStatus
        /// </summary>
        /// <param name="Id">DeliveryStatus Id</param>
        /// <param name="status">Message status</param>
        /// <returns>boolean</returns>
        public static bool UpdateDeliveryStatus(int Id, MessageStatus status)
        {
            var recordUpdated = false;

            // Only the Status column is changed, and the row is found by its DeliveryStatus Id.
            var queryDS = "UPDATE [DeliveryStatus] SET [Status] = ? WHERE Id=?;";

            try
            {
                using (var deleiveryStatusEntity = new EntityManager<Message>(EntityManager<Message>.ConnectionBehavior.KeepOpen))
                {

                    deleiveryStatusEntity.ExecuteNonQuery(queryDS, status, Id);
                }

                recordUpdated = true;
            }
            catch (SQLiteException exception)
            {
                recordUpdated = false;
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
            }
            catch (Exception e)
            {
                recordUpdated = false;
                Logger.Log(new LogEntry(e.Message + e.StackTrace));
            }

            return recordUpdated;
        }

        /// <summary>
        /// Delete Delivery Status
        /// </summary>
        /// <param name="deliveryStatus">Delivery Status</param>
        /// <returns>boolean</returns>
        public static bool DeleteDeliveryStatus(DeliveryStatus deliveryStatus)
        {
            var recordDeleted = false;

            try
            {
                // The row is removed through the entity's Delete, and success means no exception
                // was thrown.
                using (var deleiveryStatusEntity = new EntityManager<DeliveryStatus>(EntityManager<DeliveryStatus>.ConnectionBehavior.KeepOpen))
                {
                    deleiveryStatusEntity.Delete(deliveryStatus);

                    recordDeleted = true;
                }
            }
            catch (SQLiteException exception)
            {
                Logger.Log(new LogEntry(exception.Message + exception.StackTrace));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }

            return recordDeleted;
        }
        #endregion Delivery Status

        #region Regex
        public static List<string> GetLinks(string body)
        {
            // Returns every URL found in the body, each given a scheme. An empty list means none
            // were found or the body could not be scanned; a null body, for instance, makes
            // Matches throw.
            List<string> links = new List<string>();
            try
            {
                // Every match of this first pattern is removed from the body before the URL
                // search, so only the remaining text can yield links.
                var matchedLinks = @"0{1}x{1}F{1}0{2}x{1}9{1}F{1}0{1}x{1}8{1}7{1}0{1}x{1}\w{2}0{1}x{1}F{1}0{2}x{1}9{1}F{1}0{1}x{1}8{1}7{1}0{1}x{1}\w{2}|0{1}x{1}F{1}0{1}0{1}x{1}9{1}F{1}0{1}x{1}\w{2}0{1}x{1}\w{2}|0{1}x{1}E{1}[0-9]{1}0{1}x{1}\w{2}0{1}x{1}\w{2}|0{1}x{1}C{1}2{1}0{1}x{1}\w{2}|0{1}x{1}([0-9]{3})x{1}E{1}\d{2}x{1}([0-9]{3})x{1}\w{2}|:{1}\({1}|:{1}'{1}\({1}|:{1}D{1}|:{1}-{1}O{1}|:{1}o{1}|={1}-{1}o{1}|={1}-{1}0{1}|:{1}-{1}P{1}|:{1}P{1}|;{1}-{1}\){1}|;{1}\){1}|:{1}-{1}S{1}|:{1}s{1}|'{1}:{1}-{1}\\{1}|:{1}-{1}/{1}|o{1}_{1}O{1}|:{1}-{1}\|{1}|:{1}\|{1}|:{1}-{1}@{1}|:{1}@{1}|x{1}-{1}\({1}|:{1}O{1}|O{1}:{1}-{1}\){1}|o{1}:{1}\){1}|>{1}:{1}\){1}|B{1}-{1}\){1}|8{1}-{1}\){1}|:{1}-{1}\*{1}|:{1}-{1}\){1}|:{1}\){1}|<{1}3{1}";
                Regex linkParser = new Regex(matchedLinks, RegexOptions.IgnoreCase);

                var matches = linkParser.Matches(body);

                foreach (Match emoticon in matches)
                {
                    // Replace removes every occurrence of the matched text, not just the matched
                    // position. The Contains test then skips later matches of the same text, which
                    // are already gone.
                    if (body.Contains(emoticon.ToString()))
                    {
                        body = body.Replace(emoticon.ToString(), "");
                    }
                }

                var urlPattern = @"((http|ftp|https)://([\w+?\.\w+])+([a-zA-Z0-9\~\!\@\#\$\%\^\&\*\(\)_\-\=\+\\\/\?\.\:\;\']*)?)|((w{3}\.\w+?\.\w+)+([a-zA-Z0-9\~\!\@\#\$\%\^\&\*\(\)_\-\=\+\\\/\?\.\:\;\']*)?)";
                Regex regexURL = new Regex(urlPattern, RegexOptions.IgnoreCase);


                var urls = regexURL.Matches(body);

                foreach (Match match in urls)
                {
                    if (match.ToString().StartsWith("http://") || match.ToString().StartsWith("https://") || match.ToString().StartsWith("ftp://"))
                    {
                        links.Add(match.ToString());
                    }
                    else
                    {
                        links.Add("http://" + match.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
            return links;

        }

        public static bool SaveLinkPreviewInfo(string body, string fileName, string filePath, int uid)
        {
            bool status = false;
            string html = "";
            string title = "";
            string description = "";
            string iconPath = "";
            try
            {
                // One Link attachment is saved per URL in the body, keyed by message UID. The
                // returned status reflects only the last SaveAttachment call, and is false when
                // the body has no links.
                List<string> unformattedLinks = GetLinks(body);
                var fileNameTemplate = fileName;
                var folderPath = filePath;

                int count = 1;
                foreach (string link in unformattedLinks)
                {
                    try
                    {
                        // The page is downloaded synchronously and scanned with regular
                        // expressions instead of being parsed. The title is the text of the first
                        // title element. The description is the HtmlDecoded content of the first
                        // meta tag named exactly Description or description. A failed fetch is
                        // logged, and the loop still goes on to the icon.
                        System.Net.WebRequest request = System.Net.WebRequest.Create(link);
                        System.Net.WebResponse response = request.GetResponse();
                        Stream dataStream = response.GetResponseStream();
                        using (StreamReader reader = new StreamReader(dataStream))
                        {
                            html = reader.ReadToEnd();
                        }

                        title = System.Text.RegularExpressions.Regex.Match(html, @"\<title\b[^>]*\>\s*(?<Title>[\s\S]*?)\</title\>", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Groups["Title"].Value;
                        Regex regexDescription = new Regex(@"<meta[\s]+[^>]*?name[\s]?=[\s\""\']+(.*?)[\s\""\']+content[\s]?=[\s\""\']+(.*?)[\""\']+.*?>");
                        foreach (Match regexDescriptionMatch in regexDescription.Matches(html))
                        {
                            if ((regexDescriptionMatch.Groups[1].Value == "Description") || (regexDescriptionMatch.Groups[1].Value == "description"))
                            {
                                description = System.Net.WebUtility.HtmlDecode(regexDescriptionMatch.Groups[2].Value);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                    }
                    // The icon is fetched from /favicon.ico appended to the link itself. Its name
                    // comes from the template, with every LINKICON replaced by LINKICON_ and a
                    // running number. Example: template LINKICON.png gives LINKICON_1.png for the
                    // first link and LINKICON_2.png for the second. folderPath is prefixed without
                    // a separator, so it must end with one.
                    iconPath = link + "/favicon.ico";
                    fileName = fileNameTemplate.Replace("LINKICON", "LINKICON_" + count.ToString());
                    filePath = folderPath + fileName;
                    count++;
                    try
                    {
                        using (System.Net.WebClient webClient = new System.Net.WebClient())
                        {
                            // A failed icon download is logged, and the attachment is still saved
                            // pointing at the intended path.
                            webClient.DownloadFile(iconPath, filePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                    }

                    var attachment = new Attachment();
                    attachment.MessageUID = uid;
                    attachment.MIMEId = link;
                    attachment.MIMEType = AttachmentType.Link;
                    // The description is stored as one text of the form Title=... Description=...,
                    // and FileName, FilePath and ThumbnailPath all refer to the downloaded icon.
                    attachment.MIMEDescription = "Title=" + title + " Description=" + description;

                    string extension = System.IO.Path.GetFileName(filePath);
                    attachment.FileName = extension;
                    attachment.FilePath = filePath;
                    attachment.MessageUID = uid;
                    attachment.MIMEType = Enums.AttachmentType.Link;
                    attachment.MIMEDescription = "Title=" + title + " Description=" + description;
                    attachment.FileName = fileName;
                    attachment.FilePath = filePath;
                    attachment.ThumbnailPath = filePath;
                    // Only MessageUID is set here, so InsertAttachment has to resolve the local
                    // MessageID from the UID before the row can be inserted.
                    status = SaveAttachment(attachment);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }
            return status;
        }

        public static bool SaveLinkPreviewInfoWithId(string url, string filePath, int id, Attachment attachment = null)
        {
            bool status = false;
            string html = "";
            string title = "";
            string description = "";
            string iconPath = "";
            try
            {
                // Does the same fetch and extraction as SaveLinkPreviewInfo for a single URL. It
                // is keyed by the local message id, and filePath is used as given for the icon.
                try
                {
                    System.Net.WebRequest request = System.Net.WebRequest.Create(url);
                    System.Net.WebResponse response = request.GetResponse();
                    Stream dataStream = response.GetResponseStream();
                    using (StreamReader reader = new StreamReader(dataStream))
                    {
                        html = reader.ReadToEnd();
                    }

                    title = System.Text.RegularExpressions.Regex.Match(html, @"\<title\b[^>]*\>\s*(?<Title>[\s\S]*?)\</title\>", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Groups["Title"].Value;

                    Regex regexDescription = new Regex(@"<meta[\s]+[^>]*?name[\s]?=[\s\""\']+(.*?)[\s\""\']+content[\s]?=[\s\""\']+(.*?)[\""\']+.*?>");
                    foreach (Match regexDescriptionMatch in regexDescription.Matches(html))
                    {
                        if ((regexDescriptionMatch.Groups[1].Value == "Description") || (regexDescriptionMatch.Groups[1].Value == "description"))
                        {
                            description = System.Net.WebUtility.HtmlDecode(regexDescriptionMatch.Groups[2].Value);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                }
                iconPath = url + "/favicon.ico";
                using (System.Net.WebClient webClient = new System.Net.WebClient())
                {
                    try
                    {
                        webClient.DownloadFile(iconPath, filePath);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                    }
                }
                // A caller-supplied attachment is reused and overwritten but keeps its Id and
                // other fields, so SaveAttachment may resolve it to an update. Otherwise a new
                // attachment is built.
                if (attachment == null)
                {
                    attachment = new Attachment();
                }
                attachment.MessageID = id;
                attachment.MIMEId = url;
                attachment.MIMEType = AttachmentType.Link;
                // A description that is the literal text null is stored as empty.
                if (description == "null")
                {
                    description = string.Empty;
                }
                attachment.MIMEDescription = "Title=" + title + " Description=" + description;

                string extension = System.IO.Path.GetFileName(filePath);
                // FileName is the last segment of filePath, and both paths point at the downloaded
                // icon.
                attachment.FileName = extension;
                attachment.FilePath = filePath;
                attachment.ThumbnailPath = filePath;
                status = SaveAttachment(attachment);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }
            return status;
        }
        #endregion
    }
}
