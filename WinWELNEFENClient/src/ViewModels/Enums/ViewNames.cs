namespace WinWELNEFENClient.ViewModels.Enums
{
    /// <summary>
    /// The view the main window shows (WELNEFENMainViewModel.CurrentView).
    /// </summary>
    public enum ViewNames
    {
        None,
        Conversation,
        Recepients,
        Gallery,
        GalleryFromBubble,
        GalleryFromConversationList,
        HideGalleryFromConversationList,
        Carousel
    }
}
