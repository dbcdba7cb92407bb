namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// The tab of the emoji picker an emoji is listed under (EmojiViewModel.SelecetdEmojiCategory).
    /// </summary>
    public enum EmojiCategory
    {
        Heart,
        Smiley,
        Nature,
        Sound,
        Home,
        Characters,
        Uncategorized
    }
}
