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
        // The menu sets DeviceDisconnect; the page switch reads DisconnectDevice.
        DisconnectDevice = DeviceDisconnect,
        About,
        TermsAndConditions,
        PrivacyPolicy
    }
}
