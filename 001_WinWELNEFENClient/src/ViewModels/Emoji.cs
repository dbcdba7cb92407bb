namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// One emoji of SharedDataService.Emojies: the code that stands for it in message text, the
    /// pack path of its icon and its picker category.
    /// </summary>
    public class Emoji
    {
        public string EmojiByteString { get; set; }

        public string Icon { get; set; }

        public EmojiCategory Category { get; set; }
    }
}
