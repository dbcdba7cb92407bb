/*
 * Plain holder of one contact entry: two integer ids and three strings, with no logic.
 */
namespace WinWELNEFENDataLibrary.Models
{
    public class ContactDetails
    {
        public int AddressID { get; set; }

        public int ContactID { get; set; }

        public string Content { get; set; }

        public string Name { get; set; }

        public string PicturePath { get; set; }
    }
}
