/*
 * Message origins with implicit values: IMAP is 0, Web 1, Phone 2.
 */
namespace WinWELNEFENDataLibrary.Enums
{
    public enum MessageSource
    {
        IMAP,
        Web,
        Phone
    }
}
