namespace WinWELNEFENClient.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    public static class TextEncodeAndDecoder
    {
        /// <summary>
        /// Converts the message body text to base 64 encoding.
        /// </summary>
        /// <param name="messageBody">Message body as input to convert.</param>
        /// <returns>Converted Base64 encoded string.</returns>
        public static string EncodeMessageToBase64(string messageBody)
        {
            // Builds the byte sequence that ParseEmoji produces in reverse: each "0x" followed by
            // two hex digits becomes one byte, and every other character becomes its UTF-8 bytes.
            List<byte> byteList = new List<byte>();
            int currentIndex = 0;
            for (int i = 0; i < messageBody.Length; i++)
            {
                // currentIndex moves by up to 4 per pass while i moves by 1, so the loop has to
                // stop once currentIndex reaches the end.
                if (currentIndex >= messageBody.Length)
                {
                    break;
                }

                // An escape is "0x" and two hex digits, which may end the text. "0x" before
                // anything else is copied as ordinary characters.
                if (currentIndex + 3 < messageBody.Length && messageBody.Substring(currentIndex, 1) == "0" && messageBody.Substring(currentIndex + 1, 1) == "x" && Uri.IsHexDigit(messageBody[currentIndex + 2]) && Uri.IsHexDigit(messageBody[currentIndex + 3]))
                {
                    string strCharacter = messageBody.Substring(currentIndex + 2, 2);
                    currentIndex = currentIndex + 4;
                    byteList.Add((byte)Convert.ToByte(strCharacter, 16));
                }
                else
                {
                    // UTF-8, as the receiver decodes it; a surrogate pair is one character.
                    int charLength = char.IsHighSurrogate(messageBody[currentIndex]) && currentIndex + 1 < messageBody.Length ? 2 : 1;
                    byteList.AddRange(Encoding.UTF8.GetBytes(messageBody.Substring(currentIndex, charLength)));
                    currentIndex = currentIndex + charLength;
                }
            }

            byte[] byteArray = byteList.ToArray();
            string str = Convert.ToBase64String(byteArray);
            return str;
        }

        /// <summary>
        /// Converts the message body text to base 64 encoding.
        /// </summary>
        /// <param name="messageBody">Message body as input to convert.</param>
        /// <returns>Converted Base64 encoded string.</returns>
        public static string EncodeMessageToBase64_1(string messageBody)
        {
            // Plain UTF-8 to Base64 with no emoji escapes. For example, "hi" gives the bytes 68
            // 69, which encode to "aGk=".
            byte[] b = Encoding.UTF8.GetBytes(messageBody);
            string encodedString = Convert.ToBase64String(b, 0, b.Length);
            return encodedString;
        }

        /// <summary>
        /// Decodes the message body text from base 64 encoding.
        /// </summary>
        /// <param name="messageBody">Message body as input to convert.</param>
        /// <returns>Converted string.</returns>
        public static string DecodeMessageFromBase64ToMessage(string messageBody)
        {
            string originalText = string.Empty;

            // Text that is not valid Base64 is returned unchanged, so callers get the raw input
            // back instead of an exception.
            try
            {
                byte[] b = Convert.FromBase64String(messageBody);
                string decodedString = Encoding.UTF8.GetString(b, 0, b.Length);
                // Emoji in the decoded text are turned into "0x.." hex escapes before it is
                // returned.
                originalText = ParseEmoji(decodedString);
            }
            catch (Exception)
            {
                originalText = messageBody;
            }

            return originalText;
        }

        /// <summary>
        /// Turns the emoji codes ParseEmoji writes ("0xF00x9F0x8D0x94") back into the characters
        /// they stand for, as Copy and Forward carry the text.
        /// </summary>
        public static string DecodeEmojiCodes(string text)
        {
            // A run stands for emoji only when ParseEmoji writes it back as it is; other "0x" text stays as typed.
            return Regex.Replace(text, "(0x[0-9A-F]{2})+", code =>
            {
                string characters = Encoding.UTF8.GetString(code.Value.Split(new[] { "0x" }, StringSplitOptions.RemoveEmptyEntries).Select(hex => Convert.ToByte(hex, 16)).ToArray());
                return ParseEmoji(characters) == code.Value ? characters : code.Value;
            });
        }

        /// <summary>
        /// Decodes the message body text from quoted printable encoding.
        /// </summary>
        /// <param name="messageBody">Message body as input to convert.</param>
        /// <returns>Converted string.</returns>
        public static string DecodeFromQuotedPrintableToMessage(string messageBody)
        {
            string originalText = messageBody;

            // An out-of-range escape or a bad hex pair near the end throws. The catch then falls
            // back to the undecoded body.
            try
            {
                string stringToParseEmoji = DecodeFromQuotedPrintable(messageBody, "");
                originalText = ParseEmoji(stringToParseEmoji);
            }
            catch (Exception)
            {
                originalText = messageBody;
            }

            return originalText;
        }

        /// <summary>
        /// Returns hex codes for emojis from the string.
        /// </summary>
        /// <param name="utf8String">The UTF8 input string.</param>
        /// <returns>String with emoji hexcodes</returns>
        private static string ParseEmoji(string utf8String)
        {
            // Walks text elements, not chars, so a surrogate pair or a base character with
            // combining marks is tested as one unit.
            string returnValue = string.Empty;
            TextElementEnumerator enumerator = StringInfo.GetTextElementEnumerator(utf8String);
            while (enumerator.MoveNext())
            {
                string stringValue = enumerator.GetTextElement();
                byte[] bytes = Encoding.UTF8.GetBytes(stringValue);
                if (CheckIfEmoji(bytes))
                {
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        // Hex is written without padding, so a byte below 0x10 takes only one
                        // digit. Emoji bytes here start at 0x23, so every byte gets two digits.
                        // For example, the element F0 9F 98 80 becomes "0xF00x9F0x980x80".
                        returnValue = returnValue + "0x" + bytes[i].ToString("X");
                    }
                }
                else
                {
                    returnValue += stringValue;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Execute Quoted Printable decode algorithm for the input string.
        /// </summary>
        /// <param name="input">input string </param>
        /// <param name="bodycharset">body character set</param>
        /// <returns>Quoted Printable decode string</returns>
        private static string DecodeFromQuotedPrintable(string input, string bodycharset)
        {
            int i = 0;
            List<byte> result = new List<byte>();
            while (i < input.Length)
            {
                if (input[i] == '=' && i + 2 < input.Length && input[i + 1] == '\r' && input[i + 2] == '\n')
                {
                    // "=" followed by CRLF is a soft line break. It joins lines and adds no byte.
                    i += 3;
                }
                else if (input[i] == '=' && (i + 1 == input.Length || input[i + 1] == '\n'))
                {
                    // So is "=" before a bare LF, or at the very end of the input.
                    i += 2;
                }
                else if (input[i] == '=')
                {
                    // Takes the two characters after "=" as a hex byte. For example, "=C3=A9"
                    // gives the bytes C3 A9.
                    var hex = input.ToString();
                    hex = hex.Substring(i + 1, 2);
                    int charCode = Convert.ToInt32(hex, 16);
                    byte s = Convert.ToByte(charCode);

                    result.Add(s);
                    i += 3;
                }
                else
                {
                    // Literal characters are truncated to one byte, which assumes the input is
                    // ASCII.
                    result.Add((byte)input[i]);
                    ++i;
                }
            }

            // Encoding decode.
            if (string.IsNullOrEmpty(bodycharset))
            {
                return Encoding.UTF8.GetString(result.ToArray());
            }
            else if (String.Compare(bodycharset, "ISO-2022-JP", true) == 0)
            {
                // Decodes ISO-2022-JP bodies using Shift_JIS.
                return Encoding.GetEncoding("Shift_JIS").GetString(result.ToArray());
            }
            else
            {
                return Encoding.GetEncoding(bodycharset).GetString(result.ToArray());
            }
        }

        /// <summary>
        /// Check if unicode chars present
        /// </summary>
        /// <param name="messageBody">message body</param>
        /// <returns>true or false</returns>
        public static bool IsUnicodeCharactersPresent(string messageBody)
        {
            bool isUnicodePresent = false;
            try
            {
                TextElementEnumerator enumerator = StringInfo.GetTextElementEnumerator(messageBody);
                while (enumerator.MoveNext())
                {
                    string stringValue = enumerator.GetTextElement();
                    byte[] bytes = Encoding.UTF8.GetBytes(stringValue);
                    // Any text element that takes more than one UTF-8 byte, meaning anything
                    // outside ASCII, counts as Unicode.
                    if (bytes.Length > 1)
                    {
                        isUnicodePresent = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return isUnicodePresent;
        }

        /// <summary>
        /// Checks if the utf string is emoji
        /// </summary>
        /// <param name="arr">The input array</param>
        /// <returns>True if emoji else false</returns>
        private static bool CheckIfEmoji(byte[] arr)
        {
            bool isEmoji = false;
            // Each entry is a text element's UTF-8 bytes, written as "x" plus unpadded uppercase
            // hex per byte, in the same form strValue is built below.
            string[] basicEmojiArr = {
                "xC2xA9", "xC2xAE", "xE2x80xBC", "xE2x81x89", "x38xE2x83xA3", 
                "x39xE2x83xA3", "x37xE2x83xA3", "x36xE2x83xA3", 
                "x31xE2x83xA3", "x30xE2x83xA3", "x32xE2x83xA3", 
                "x33xE2x83xA3", "x35xE2x83xA3", "x34xE2x83xA3", 
                "x23xE2x83xA3", "xE2x84xA2", "xE2x84xB9", "xE2x86x94", 
                "xE2x86x95", "xE2x86x96", "xE2x86x97", "xE2x86x98", 
                "xE2x86x99", "xE2x86xA9", "xE2x86xAA", "xE2x8Cx9A", 
                "xE2x8Cx9B", "xE2x8FxA9", "xE2x8FxAA", "xE2x8FxAB",
                "xE2x8FxAC", "xE2x8FxB0", "xE2x8FxB3", "xE2x96xAA", 
                "xE2x96xAB", "xE2x96xB6", "xE2x97x80", "xE2x97xBB", 
                "xE2x97xBC", "xE2x97xBD", "xE2x97xBE", "xE2x98x80", "xE2x98x81", 
                "xE2x98x8E", "xE2x98x91", "xE2x98x94", "xE2x98x95", "xE2x98x9D", 
                "xE2x98xBA", "xE2x99x88", "xE2x99x89", "xE2x99x8A", "xE2x99x8B", 
                "xE2x99x8C", "xE2x99x8D", "xE2x99x8E", "xE2x99x8F", "xE2x99x90", 
                "xE2x99x91", "xE2x99x92", "xE2x99x93", "xE2x99xA0", "xE2x99xA3", 
                "xE2x99xA5", "xE2x99xA6", "xE2x99xA8", "xE2x99xBB", "xE2x99xBF", 
                "xE2x9Ax93", "xE2x9AxA0", "xE2x9AxA1", "xE2x9AxAA", "xE2x9AxAB",
                "xE2x9AxBD", "xE2x9AxBE", 
                "xE2x9Bx84", "xE2x9Bx85", "xE2x9Bx8E", "xE2x9Bx94",
                "xE2x9BxAA", "xE2x9BxB2", "xE2x9BxB3", "xE2x9BxB5", 
                "xE2x9BxBA", "xE2x9BxBD", "xE2xA4xB4", "xE2xA4xB5", 
                "xE2xACx85", "xE2xACx86", "xE2xACx87", "xE2xACx9B", 
                "xE2xACx9C", "xE2xADx90", "xE2xADx95", "xE3x80xB0",
                "xE3x80xBD", "xE3x8Ax97", "xE3x8Ax99" };

            try
            {
                if (arr.Length > 1)
                {
                    // A lead pair of F0 9F counts as emoji with no further checks.
                    if (arr[0].ToString("X") == "F0" && arr[1].ToString("X") == "9F")
                    {
                        isEmoji = true;
                    }
                    else
                    {
                        string strValue = string.Empty;
                        for (int i = 0; i < arr.Length; i++)
                        {
                            strValue = strValue + "x" + arr[i].ToString("X");
                        }

                        for (int i = 0; i < basicEmojiArr.Length; i++)
                        {
                            if (basicEmojiArr[i] == strValue)
                            {
                                isEmoji = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return isEmoji;
        }
    }
}
