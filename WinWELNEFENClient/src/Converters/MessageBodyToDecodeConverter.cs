/*
 * Turns the Body of a Message, or the MessageText of a Notification, into display text for a WPF
 * binding by decoding it according to its ContentEncoding. Any other value, and any null or empty
 * text, gives an empty string.
 */
using System;
using System.Windows.Data;
using WinWELNEFENClient.Utilities;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENDataLibrary.Models;

namespace WinWELNEFENClient.Converters
{
    /// <summary>
    /// Gives the text of a Message or Notification body, decoded by its ContentEncoding.
    /// </summary>
    public class MessageBodyToDecodeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string body;
            MessageContentEncoding encoding;
            if (value is Message)
            {
                body = ((Message)value).Body;
                encoding = ((Message)value).ContentEncoding;
            }
            else if (value is Notification)
            {
                body = ((Notification)value).MessageText;
                encoding = ((Notification)value).ContentEncoding;
            }
            else
                return string.Empty;
            if (string.IsNullOrEmpty(body))
                return string.Empty;
            // Base64 is how the sync code stores text containing a non-ASCII character, as Base64
            // of its UTF-8 bytes.
            if (encoding == MessageContentEncoding.Base64)
                return TextEncodeAndDecoder.DecodeMessageFromBase64ToMessage(body);
            if (encoding == MessageContentEncoding.QuotedPrintable)
                return TextEncodeAndDecoder.DecodeFromQuotedPrintableToMessage(body);
            // Any other encoding is shown exactly as stored.
            return body;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way, so a binding that writes back to the source throws here.
            throw new NotImplementedException();
        }
    }
}
