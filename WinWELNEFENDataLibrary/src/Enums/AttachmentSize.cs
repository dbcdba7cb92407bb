/*
 * Attachment sizes valued 0 to 3, with ActualSize as the zero default.
 */
namespace WinWELNEFENDataLibrary.Enums
{
    public enum AttachmentSize
    {
        ActualSize = 0,
        Small = 1,
        Medium = 2,
        Large = 3
    }
}
