using System.Collections;
using System.Linq;
using System.Resources;
using WinWELNEFENClient.Utilities;
using WinWELNEFENClient.ViewModels;
using Xunit;

namespace WinWELNEFEN.Tests
{
    /// <summary>
    /// Message bodies as the client sends and receives them: emoji travel as their UTF-8 bytes and
    /// show in the text as "0x.." codes, which EmojiHelper turns into pictures.
    /// </summary>
    public class ClientFoundationTests
    {
        [Fact]
        public void Base64BodiesKeepTheirTextAndEmojiCodes()
        {
            // Sent with an emoji: the codes become bytes, the other text UTF-8.
            string sent = TextEncodeAndDecoder.EncodeMessageToBase64("café 0xF00x9F0x980x80");
            Assert.Equal("café 0xF00x9F0x980x80", TextEncodeAndDecoder.DecodeMessageFromBase64ToMessage(sent));

            // Received from a phone: emoji become codes, other characters stay as they are.
            string received = TextEncodeAndDecoder.EncodeMessageToBase64_1("\u263A and \u20AC \U0001F600");
            Assert.Equal("0xE20x980xBA and \u20AC 0xF00x9F0x980x80", TextEncodeAndDecoder.DecodeMessageFromBase64ToMessage(received));
            // The other emoji of CheckIfEmoji's table too; "0x" before a word is text.
            Assert.Equal("0xC20xA9 0x380xE20x830xA3", TextEncodeAndDecoder.DecodeMessageFromBase64ToMessage(TextEncodeAndDecoder.EncodeMessageToBase64_1("\u00A9 8\u20E3")));
            Assert.Equal("10x more", TextEncodeAndDecoder.DecodeMessageFromBase64ToMessage(TextEncodeAndDecoder.EncodeMessageToBase64("10x more")));

            Assert.True(TextEncodeAndDecoder.IsUnicodeCharactersPresent("café"));
            Assert.False(TextEncodeAndDecoder.IsUnicodeCharactersPresent("plain text"));
        }

        [Fact]
        public void EachEmojiOfTheTableIsFoundForItsReceivedBytesAndCopiedAsItsCharacter()
        {
            foreach (Emoji emoji in Emoji.Table)
            {
                // As a phone sends it: the emoji's UTF-8 bytes; the bubble looks its code up.
                string character = TextEncodeAndDecoder.DecodeEmojiCodes(emoji.EmojiByteString);
                string received = TextEncodeAndDecoder.EncodeMessageToBase64_1("Lunch at 1? " + character);
                Assert.Equal("Lunch at 1? " + emoji.EmojiByteString, TextEncodeAndDecoder.DecodeMessageFromBase64ToMessage(received));
            }
            Assert.Equal("Lunch at 1? \U0001F354 Pin 0x1F4, 0xDEADBEEF", TextEncodeAndDecoder.DecodeEmojiCodes("Lunch at 1? 0xF00x9F0x8D0x94 Pin 0x1F4, 0xDEADBEEF"));

            // EmojiHelper.EmojiList keys on the code, GetPlainText on the picture: one of each.
            Assert.Equal(Emoji.Table.Length, Emoji.Table.Select(e => e.EmojiByteString).Distinct().Count());
            Assert.Equal(Emoji.Table.Length, Emoji.Table.Select(e => e.Icon).Distinct().Count());
            var pictures = new ResourceReader(typeof(Emoji).Assembly.GetManifestResourceStream("WinWELNEFENClient.g.resources"))
                .Cast<DictionaryEntry>().Select(r => (string)r.Key).ToList();
            Assert.All(Emoji.Table, e => Assert.Contains(e.Icon.TrimStart('/').ToLowerInvariant(), pictures));
            // Every tab the picker's buttons choose lists some.
            Assert.All(new[] { EmojiCategory.Smiley, EmojiCategory.Heart, EmojiCategory.Nature, EmojiCategory.Sound, EmojiCategory.Home, EmojiCategory.Characters },
                c => Assert.Contains(Emoji.Table, e => e.Category == c));
        }

        [Fact]
        public void QuotedPrintableBodiesAreDecodedAndBadBodiesComeBackUnchanged()
        {
            Assert.Equal("café 0xF00x9F0x980x80ok", TextEncodeAndDecoder.DecodeFromQuotedPrintableToMessage("caf=C3=A9 =F0=9F=98=80=\r\nok"));
            Assert.Equal("50=ZZ off", TextEncodeAndDecoder.DecodeFromQuotedPrintableToMessage("50=ZZ off"));
            // Soft line breaks before a bare LF and at the end.
            Assert.Equal("caf\u00E9 ok", TextEncodeAndDecoder.DecodeFromQuotedPrintableToMessage("caf=C3=A9 =\nok="));
            Assert.Equal("not base64!", TextEncodeAndDecoder.DecodeMessageFromBase64ToMessage("not base64!"));
        }
    }
}
