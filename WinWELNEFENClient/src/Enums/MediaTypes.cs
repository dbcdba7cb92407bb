namespace WinWELNEFENClient.Enums
{
    /// <summary>
    /// The media filter the gallery shows (MediaGalleryViewModel.CurrentViewType).
    /// </summary>
    public enum MediaTypes
    {
        All,
        Photos,
        Vcard,
        Locations,
        Links
    }
}
