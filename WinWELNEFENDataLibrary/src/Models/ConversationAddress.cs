/*
 * SQLite link table Conversation_Address pairing conversation and address ids, both indexed, with
 * no primary key.
 */
using SQLite;

namespace WinWELNEFENDataLibrary.Models
{
    [Table("Conversation_Address")]
    public sealed class ConversationAddress
    {
        [Indexed]
        public int ConversationId { get; set; }

        [Indexed]
        public int AddressId { get; set; }
    }
}
