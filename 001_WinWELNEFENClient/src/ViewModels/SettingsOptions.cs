namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// The page the settings window shows (SettingsMainViewModel.SelectedOption).
    /// </summary>
    public enum SettingsOptions
    {
        Notification,
        AutoReply,
        ConversationPreview,
        DeviceDisconnect,
        DisconnectDevice,
        About,
        TermsAndConditions,
        PrivacyPolicy
    }
}
