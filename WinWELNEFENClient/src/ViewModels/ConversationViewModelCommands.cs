namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// What ConversationViewModel asks the conversation list and its windows to do, through its Command property.
    /// </summary>
    public enum ConversationViewModelCommands
    {
        None,
        ClosePreviewWindow,
        DeleteConversation,
        ForwardMessage,
        HideMediaGalleryFromConversationList,
        RefreshEnded,
        RefreshStarted,
        RemoveConversation,
        ReplyToSender,
        ShowComposeView,
        ShowComposeViewForSelectedRecipient,
        ShowInEditMode,
        ShowMediaGallery,
        ShowMediaGalleryFromBubble,
        ShowMediaGalleryFromConversationList,
        ShowNormalMode,
        ShowPreviewWindow,
        ShowRecepientsView
    }
}
