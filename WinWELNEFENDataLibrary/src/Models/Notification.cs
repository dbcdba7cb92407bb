/*
 * Defines the records behind the inbox list. SyncSnapshot stores, per conversation, the lowest and
 * highest locally saved message UIDs. Notification is an inbox row whose computed properties turn
 * its raw fields into display text and pictures. ConversationText builds a participant label from
 * Contacts, or from ConversationID split on semicolons when Contacts is null, and both sources
 * follow the same truncation rules. Message text and up to four contact pictures are also derived
 * on every read, with fixed image paths as fallbacks. No getter caches its result, so each one
 * recomputes from the current field values and from UserSettings.MDN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using WinWELNEFENDataLibrary.Enums;

namespace WinWELNEFENDataLibrary.Models
{
    /// <summary>
    ///     This table keeps track of the last conversation/notification saved locally for each conversation
    /// </summary>
    public sealed class SyncSnapshot
    {
        /// <summary>
        /// SQLite creates an index on this column, so queries that filter snapshots by
        /// ConversationID can use it.
        /// </summary>
        [Indexed]
        public string ConversationID { get; set; }
        ///// <summary>
        /////     Last message uid from this conversation that we have saved local
        ///// </summary>
        public int MaxUID { get; set; }

        ///// <summary>
        /////     First message uid from this conversation that we have saved local
        ///// </summary>
        public int MinUID { get; set; }

    }

    /// <summary>
    ///     This is the notification message that shows up on the inbox page
    /// </summary>
    public class Notification
    {
        /// <summary>
        ///     ID of this notification message
        /// </summary>
        public int MessageId { get; set; }

        /// <summary>
        ///     Date of this notification message
        /// </summary>
        public DateTime MessageDate { get; set; }

        /// <summary>
        ///     Text of this notification message
        /// </summary>
        public string MessageText { get; set; }

        /// <summary>
        ///     The type of notificaiton message
        /// </summary>
        public MessageType Type { get; set; }

        /// <summary>
        ///     Conversation ID of the parent
        /// </summary>
        public string ConversationID { get; set; }

        ///// <summary>
        /////     Local conversation ID of the parent
        ///// </summary>
        public int LocalConversationID { get; set; }

        /// <summary>
        ///     Number of unread notification within the conversation.  Highlighted notifications mark anything that is 1 or greater as bold
        /// </summary>
        public int UnreadMessageCount { get; set; }

        /// <summary>
        /// ///     Count of recepients in this conversation, not counting you.
        /// </summary>
        public int RecepientsCount { get; set; }

        /// <summary>
        ///     The thumbnail image for this conversation
        /// </summary>
        public string ThumbnailPath { get; set; }

        /// <summary>
        ///     You'll only get these details for conversations
        /// </summary>
        public List<ContactDetails> Contacts { get; set; }

        /// <summary>
        /// Gets the content encoding for this message.  Legacy messages are PlainText, and new ones are Html
        /// </summary>
        public MessageContentEncoding ContentEncoding { get; set; }

        /// <summary>
        /// A conversation with a thumbnail is neither one-to-one nor group. RecepientsCount
        /// leaves the user out, so a count of 0 or 1 is treated as one-to-one.
        /// </summary>
        public bool IsOneToOneMessage
        {
            get
            {
                return !this.HasThumbnail && this.RecepientsCount <= 1;
            }
        }
        /// <summary>
        /// With no thumbnail, two or more other recipients make this a group. It and
        /// IsOneToOneMessage are never both true, and both are false when a thumbnail exists.
        /// </summary>
        public bool IsGroupMessage
        {
            get
            {
                return !this.HasThumbnail && this.RecepientsCount > 1;
            }
        }
        /// <summary>
        /// A null or empty ThumbnailPath counts as no thumbnail. The one-to-one and group flags
        /// both depend on this value.
        /// </summary>
        public bool HasThumbnail
        {
            get
            {
                return !string.IsNullOrEmpty(this.ThumbnailPath);
            }
        }

        public string ConversationText
        {
            get
            {
                // 30 is the character budget for the label, so the examples below use maxLength
                // 30, which gives an inner limit of 24.
                return GetDisplayStringForNames(30);
            }
        }

        /// <summary>
        /// Builds the participant label from a list of names. The first name is always shown,
        /// possibly shortened. Further names are added while the text stays under maxLength - 6,
        /// and names left out are counted in a trailing " + N".
        /// </summary>
        private string GetDisplayStringForNames(int maxLength)
        {
            var toReturn = string.Empty;
            if (Contacts != null)
            {
                if (this.Contacts.Count > 0)
                {
                    // Contacts whose ContactID is 0 contribute their Content instead of their
                    // Name.
                    var fullnames = this.Contacts.Cast<ContactDetails>().Select(addVM => addVM.ContactID == 0 ? addVM.Content : addVM.Name);
                    if (fullnames != null && fullnames.Count() > 0)
                    {

                        // The first entry becomes "Me" when it equals UserSettings.MDN, or a fixed
                        // label when it equals the literal "5555". Otherwise it is used as is.
                        if (fullnames.ToList()[0] == UserSettings.MDN)
                        {
                            toReturn = "Me";
                        }
                        else if (fullnames.ToList()[0] == "5555")
                        {
                            toReturn = "Dalradex Messages";
                        }
                        else
                        {
                            toReturn = fullnames.ToList()[0];
                        }
                        // With more than one name, room must be left for the ", " separators and
                        // the " + N" suffix, so the working limit is maxLength - 6.
                        if (fullnames.Count() - 1 != 0)
                        {
                            int RemainingCount = 0;
                            if (toReturn.Length > (maxLength - 6))
                            {
                                // Example with three names whose first is 25 characters long: 25 >
                                // 24, so the first 23 characters are kept and "... + 2" is
                                // appended. No other names appear.
                                toReturn = toReturn.Substring(0, ((maxLength - 7))) + "... + " + (fullnames.Count() - 1).ToString();
                            }
                            else
                            {
                                // Each later name is appended while the text is still under the
                                // limit. Once the text reaches the limit, later iterations do
                                // nothing, so RemainingCount keeps the value set when the last
                                // name was added.
                                for (int contactCount = 1; contactCount < fullnames.Count(); contactCount++)
                                {
                                    if (toReturn.Length < maxLength - 6)
                                    {
                                        // Example: "Alice" (5) plus "Bob" (3) gives 8 < 24,
                                        // producing "Alice, Bob". RemainingCount then counts only
                                        // the names after Bob.
                                        if (toReturn.Length + fullnames.ToList()[contactCount].Length < (maxLength - 6))
                                        {
                                            toReturn = toReturn + ", " + fullnames.ToList()[contactCount];
                                            RemainingCount = fullnames.Count() - (contactCount + 1);
                                        }
                                        else
                                        {
                                            // A name that does not fit is cut so that the text
                                            // fills up to the limit. Example: "Alexandra Smith"
                                            // (15) with next name "Jonathan Doe" (12) gives 27,
                                            // which is not under 24. LengthOfStringToAdd is then
                                            // 16, and 24 - 16 = 8 characters are kept, giving
                                            // "Alexandra Smith, Jonathan...".
                                            int LengthOfStringToAdd = toReturn.Length + 1;
                                            toReturn = toReturn + ", " + fullnames.ToList()[contactCount].Substring(0, ((maxLength - 6) - LengthOfStringToAdd)) + "...";
                                            RemainingCount = fullnames.Count() - (contactCount + 1);
                                        }
                                    }
                                }
                            }
                            // This adds " + N" only for names never shown. If every name fitted,
                            // RemainingCount stays 0 and nothing is added.
                            if (RemainingCount != 0)
                            {
                                toReturn = toReturn + " + " + RemainingCount.ToString();
                            }
                        }
                        else if (fullnames.Count() - 1 == 0)
                        {
                            // A lone name is truncated only past the full maxLength. A
                            // 35-character name becomes its first 29 characters plus "...", 32
                            // characters in all.
                            if (toReturn.Length > maxLength)
                            {
                                toReturn = toReturn.Substring(0, (maxLength) - 1) + "...";
                            }
                        }
                    }

                }
            }
            else
            {
                // Without Contacts, ConversationID is read as a semicolon-separated list, and this
                // branch repeats the Contacts rules on the array. Split always returns at least
                // one element, so an ID with no ';' is handled as a single name.
                var fullnames = this.ConversationID.Split(';');
                if (fullnames != null && fullnames.Count() > 0)
                {

                    if (fullnames[0] == UserSettings.MDN)
                    {
                        toReturn = "Me";
                    }
                    else if (fullnames[0] == "5555")
                    {
                        toReturn = "Dalradex Messages";
                    }
                    else
                    {
                        toReturn = fullnames[0];
                    }
                    if (fullnames.Count() - 1 != 0)
                    {
                        int RemainingCount = 0;
                        if (toReturn.Length > (maxLength - 6))
                        {
                            toReturn = toReturn.Substring(0, ((maxLength - 7))) + "... + " + (fullnames.Count() - 1).ToString();
                        }
                        else
                        {
                            for (int contactCount = 1; contactCount < fullnames.Count(); contactCount++)
                            {
                                if (toReturn.Length < maxLength - 6)
                                {
                                    if (toReturn.Length + fullnames[contactCount].Length < (maxLength - 6))
                                    {
                                        toReturn = toReturn + ", " + fullnames[contactCount];
                                        RemainingCount = fullnames.Count() - (contactCount + 1);
                                    }
                                    else
                                    {
                                        int LengthOfStringToAdd = toReturn.Length + 1;
                                        toReturn = toReturn + ", " + fullnames[contactCount].Substring(0, ((maxLength - 6) - LengthOfStringToAdd)) + "...";
                                        RemainingCount = fullnames.Count() - (contactCount + 1);
                                    }
                                }
                            }
                        }
                        if (RemainingCount != 0)
                        {
                            toReturn = toReturn + " + " + RemainingCount.ToString();
                        }
                    }
                    else if (fullnames.Count() - 1 == 0)
                    {
                        if (toReturn.Length > maxLength)
                        {
                            toReturn = toReturn.Substring(0, (maxLength) - 1) + "...";
                        }
                    }
                }
            }
            // The result is an empty string when Contacts is non-null but empty.
            return toReturn;
        }

        /// <summary>
        /// Only text longer than 40 characters is shortened, and then to 30 characters plus "...".
        /// A 41-character message becomes 33 characters, while one of exactly 40 is returned
        /// unchanged. Null or empty text gives an empty string.
        /// </summary>
        public string TrimmedMessageText
        {
            get
            {
                string trimmedText = this.MessageText;
                if (string.IsNullOrEmpty(trimmedText))
                    return string.Empty;
                if (trimmedText.Length > 40)
                    trimmedText = trimmedText.Substring(0, 30) + "...";
                return trimmedText;
            }
        }

        /// <summary>
        /// Picture for the first contact slot of the inbox tile. The blank image means the slot has
        /// no contact. The no-avatar image means a contact exists but its PicturePath is null or
        /// empty.
        /// </summary>
        public string Contact1Image
        {
            get
            {
                // This default covers a null Contacts list as well as an empty one.
                string toReturn = "/WinWELNEFENClient;component/Images/blank_contact.png";
                if (this.Contacts != null && this.Contacts.Count > 0)
                {
                    toReturn = string.IsNullOrEmpty(this.Contacts[0].PicturePath) ? "/WinWELNEFENClient;component/Images/img_contact_no_avatar_small.jpg" : this.Contacts[0].PicturePath;
                }
                return toReturn;

            }
        }
        /// <summary>
        /// Same rule as Contact1Image for the second contact, which needs at least two entries in
        /// Contacts.
        /// </summary>
        public string Contact2Image
        {
            get
            {
                string toReturn = "/WinWELNEFENClient;component/Images/blank_contact.png";
                if (this.Contacts != null && this.Contacts.Count > 1)
                {
                    toReturn = string.IsNullOrEmpty(this.Contacts[1].PicturePath) ? "/WinWELNEFENClient;component/Images/img_contact_no_avatar_small.jpg" : this.Contacts[1].PicturePath;

                }
                return toReturn;

            }
        }
        /// <summary>
        /// Same rule for the third contact, which needs at least three entries.
        /// </summary>
        public string Contact3Image
        {
            get
            {
                string toReturn = "/WinWELNEFENClient;component/Images/blank_contact.png";
                if (this.Contacts != null && this.Contacts.Count > 2)
                {
                    toReturn = string.IsNullOrEmpty(this.Contacts[2].PicturePath) ? "/WinWELNEFENClient;component/Images/img_contact_no_avatar_small.jpg" : this.Contacts[2].PicturePath;

                }
                return toReturn;

            }
        }
        /// <summary>
        /// Same rule for the fourth contact. No picture is exposed beyond the fourth entry.
        /// </summary>
        public string Contact4Image
        {
            get
            {
                string toReturn = "/WinWELNEFENClient;component/Images/blank_contact.png";
                if (this.Contacts != null && this.Contacts.Count > 3)
                {
                    toReturn = string.IsNullOrEmpty(this.Contacts[3].PicturePath) ? "/WinWELNEFENClient;component/Images/img_contact_no_avatar_small.jpg" : this.Contacts[3].PicturePath;

                }
                return toReturn;
            }
        }



        #region Constructors

        /// <summary>
        /// All properties start at their defaults. Contacts starts null, so ConversationText reads
        /// ConversationID until a list is assigned.
        /// </summary>
        public Notification()
        {
        }

        #endregion

    }
}
