namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// How the media gallery shows its items (MediaGalleryViewModel.CurrentViewMode).
    /// </summary>
    public enum GalleryViewModes
    {
        ListView,
        Carousel,
        Location,
        OffLine
    }
}
