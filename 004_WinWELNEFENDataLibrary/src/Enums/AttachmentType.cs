namespace WinWELNEFENDataLibrary.Enums
{
    public enum AttachmentType
    {
        /// <summary>
        /// None is 0, the default for a new record. Values are fixed explicitly, so insert new
        /// members at the end.
        /// </summary>
        None = 0,
        Image = 1,
        Video = 2,
        Audio = 3,
        Link = 4,
        Maps = 5,
        VCard = 6,
        MMS = 7,
        Thumbnail = 8,
        MapsImage = 9,
    }
}
