namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// What ConversationListViewModel asks the main view-model to do, through its Command property.
    /// </summary>
    public enum ConversationListViewModelCommands
    {
        None,
        Compose,
        DeleteConversation,
        ForwardMessage,
        HideMediaGalleryFromConversationList,
        ReplyToSender,
        ShowCarousel,
        ShowConversation,
        ShowMediaGallery,
        ShowMediaGalleryFromBubble,
        ShowMediaGalleryFromConversationList,
        ShowRecepientsView
    }
}
