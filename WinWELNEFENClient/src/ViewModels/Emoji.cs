/*
 * Holds the emoji the client draws as pictures, each pairing the code that stands for it in
 * message text with an icon path and a picker tab. The static Table is the only data here: 24
 * entries, four for each of the six tabs Smiley, Heart, Nature, Sound, Home and Characters, with
 * none under Uncategorized. Table is a shared readonly array whose elements keep public setters,
 * so a change to any entry is seen by every reader of Table. The class has no behaviour of its
 * own; other code looks entries up by code, icon or category.
 */
namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// One emoji of SharedDataService.Emojies: the code that stands for it in message text, the
    /// pack path of its icon and its picker category.
    /// </summary>
    public class Emoji
    {
        /// <summary>
        /// Written as a run of bytes, each "0x" plus two uppercase hex digits, with no separator
        /// between them; every Table entry has four bytes. A new entry must keep this exact
        /// spelling and letter case, or text carrying the emoji will not match it.
        /// </summary>
        public string EmojiByteString { get; set; }

        /// <summary>
        /// A rooted relative path ending in .png. In Table the entries' paths all differ.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// Picks the picker tab that lists the emoji. No Table entry uses Uncategorized, so Table
        /// alone leaves that tab empty.
        /// </summary>
        public EmojiCategory Category { get; set; }

        /// <summary>
        /// The emoji the client shows as pictures: a few for each tab of the picker. EmojiByteString
        /// is the form TextEncodeAndDecoder gives the emoji's UTF-8 bytes in a received body; each
        /// icon is a blank placeholder of its own.
        /// </summary>
        public static readonly Emoji[] Table =
        {
            new Emoji { EmojiByteString = "0xF00x9F0x980x80", Icon = "/Images/Emoji/1F600.png", Category = EmojiCategory.Smiley },
            new Emoji { EmojiByteString = "0xF00x9F0x980x82", Icon = "/Images/Emoji/1F602.png", Category = EmojiCategory.Smiley },
            new Emoji { EmojiByteString = "0xF00x9F0x980x89", Icon = "/Images/Emoji/1F609.png", Category = EmojiCategory.Smiley },
            new Emoji { EmojiByteString = "0xF00x9F0x980x8D", Icon = "/Images/Emoji/1F60D.png", Category = EmojiCategory.Smiley },
            new Emoji { EmojiByteString = "0xF00x9F0x920x95", Icon = "/Images/Emoji/1F495.png", Category = EmojiCategory.Heart },
            new Emoji { EmojiByteString = "0xF00x9F0x920x94", Icon = "/Images/Emoji/1F494.png", Category = EmojiCategory.Heart },
            new Emoji { EmojiByteString = "0xF00x9F0x920x96", Icon = "/Images/Emoji/1F496.png", Category = EmojiCategory.Heart },
            new Emoji { EmojiByteString = "0xF00x9F0x920x99", Icon = "/Images/Emoji/1F499.png", Category = EmojiCategory.Heart },
            new Emoji { EmojiByteString = "0xF00x9F0x8C0xB8", Icon = "/Images/Emoji/1F338.png", Category = EmojiCategory.Nature },
            new Emoji { EmojiByteString = "0xF00x9F0x8C0xB2", Icon = "/Images/Emoji/1F332.png", Category = EmojiCategory.Nature },
            new Emoji { EmojiByteString = "0xF00x9F0x900xB6", Icon = "/Images/Emoji/1F436.png", Category = EmojiCategory.Nature },
            new Emoji { EmojiByteString = "0xF00x9F0x8C0x99", Icon = "/Images/Emoji/1F319.png", Category = EmojiCategory.Nature },
            new Emoji { EmojiByteString = "0xF00x9F0x8E0xB5", Icon = "/Images/Emoji/1F3B5.png", Category = EmojiCategory.Sound },
            new Emoji { EmojiByteString = "0xF00x9F0x8E0xB8", Icon = "/Images/Emoji/1F3B8.png", Category = EmojiCategory.Sound },
            new Emoji { EmojiByteString = "0xF00x9F0x940x94", Icon = "/Images/Emoji/1F514.png", Category = EmojiCategory.Sound },
            new Emoji { EmojiByteString = "0xF00x9F0x930xA2", Icon = "/Images/Emoji/1F4E2.png", Category = EmojiCategory.Sound },
            new Emoji { EmojiByteString = "0xF00x9F0x8F0xA0", Icon = "/Images/Emoji/1F3E0.png", Category = EmojiCategory.Home },
            new Emoji { EmojiByteString = "0xF00x9F0x8D0x94", Icon = "/Images/Emoji/1F354.png", Category = EmojiCategory.Home },
            new Emoji { EmojiByteString = "0xF00x9F0x9B0x81", Icon = "/Images/Emoji/1F6C1.png", Category = EmojiCategory.Home },
            new Emoji { EmojiByteString = "0xF00x9F0x940x91", Icon = "/Images/Emoji/1F511.png", Category = EmojiCategory.Home },
            new Emoji { EmojiByteString = "0xF00x9F0x910xB6", Icon = "/Images/Emoji/1F476.png", Category = EmojiCategory.Characters },
            new Emoji { EmojiByteString = "0xF00x9F0x910xAE", Icon = "/Images/Emoji/1F46E.png", Category = EmojiCategory.Characters },
            new Emoji { EmojiByteString = "0xF00x9F0x8E0x85", Icon = "/Images/Emoji/1F385.png", Category = EmojiCategory.Characters },
            new Emoji { EmojiByteString = "0xF00x9F0x910xBB", Icon = "/Images/Emoji/1F47B.png", Category = EmojiCategory.Characters },
        };
    }
}
