namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// Which view a ConversationWindow shows, set through its view-model's Command property.
    /// </summary>
    public enum ConversationWindowCommands
    {
        Normal,
        ShowComposeView,
        ShowConversation,
        ShowMessageInfo,
        ShowRecievedMessageInfo,
        ShowRecipientsView
    }
}
