/*
 * Maps the ContactGroup_Address link table: each row pairs a contact group id with an address id.
 */
using SQLite;

namespace WinWELNEFENDataLibrary.Models
{
    [Table("ContactGroup_Address")]
    public sealed class ContactGroupAddress
    {
        public ContactGroupAddress()
        {

        }

        [Indexed]
        public int ContactGroupId { get; set; }

        [Indexed]
        public int AddressId { get; set; }
    }
}
