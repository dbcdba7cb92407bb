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
        // New members; the values continue after MapsImage.
        Text = 10,
        PDF = 11,
        Other = 12,
        TYPE_TTALK = 13,
        PictureThumbnail = 14,
        RecordingThumbnail = 15,
        ClosedCaption = 16,

        // Other spellings used in the client. Each has the value of the stored member it names.
        NONE = None,
        unknown = None,
        Unknown = None,
        NoPreview = None,
        IMAGE = Image,
        image = Image,
        Picture = Image,
        Pictures = Image,
        VIDEO = Video,
        video = Video,
        Videos = Video,
        VideoThumbnail = Video,
        AUDIO = Audio,
        audio = Audio,
        AudioThumbnail = Audio,
        LINK = Link,
        Links = Link,
        URL = Link,
        MAP = Maps,
        LocationMap = Maps,
        Location = Maps,
        GPS = Maps,
        // LocationView shows it as an image, so it is the map picture, not the location vCard.
        Map = MapsImage,
        VCARD = VCard,
        Vcard = VCard,
        vCard = VCard,
        vcard = VCard,
        TYPE_VCARD = VCard,
        Contact = VCard,
        ContactDetails = VCard,
        ImageThumbnail = Thumbnail,
        TEXT_PLAIN = Text,
        File = Other,
    }
}
