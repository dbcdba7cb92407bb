/*
 * Maps a MessageStatus value to the short label shown in the UI, folding several states into four
 * labels. Carrier and device delivery states read "Delivered", in-progress states read
 * "Sending...", Pending and Sent read "Sent", and Failed reads "Failed". Null and unmapped values
 * produce an empty string, and a value that cannot be cast is logged and also yields an empty
 * string.
 */
using System;
using System.Windows.Data;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Converters
{
    public class MessageStatusToTextConverter : IValueConverter
    {
        /// <summary>
        /// Converts the value to the desired target type for the UI to process.
        /// </summary>
        /// <param name="value">The value to be converted.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string statusText = string.Empty;
            if (value == null)
            {
                return statusText;
            }

            try
            {
                // Unboxing needs the boxed value to be a MessageStatus or its underlying integral
                // type; anything else throws InvalidCastException, which the catch below logs.
                MessageStatus status = (MessageStatus)value;       
                switch (status)
                {
                    // SentToCarrier is shown as "Delivered" too, so the label does not tell
                    // carrier delivery from device delivery.
                    case MessageStatus.DeliveredToDevice:                        
                        statusText = "Delivered";
                        break;
                    case MessageStatus.DeliveredToCarrier:                        
                       statusText = "Delivered";
                        break;
                    case MessageStatus.SentToCarrier:
                       statusText = "Delivered";
                        break;
                    case MessageStatus.SendingToDevice:                        
                        statusText = "Sending...";
                 break;
                    case MessageStatus.AckReceived:
                        statusText = "Sending...";
                        break;
                    // Pending gets the same "Sent" label as Sent, while AckReceived and
                    // SendingToDevice read "Sending...".
                    case MessageStatus.Pending:                        
                      statusText = "Sent";
                        break;
                    case MessageStatus.Sent:                        
                       statusText = "Sent";
                        break;
                    case MessageStatus.Failed:
                        statusText = "Failed";
                        break;
                    default:
                        statusText = string.Empty;
                        break;
                }
            }
            catch (Exception ex)
            {
                // statusText keeps its initial empty value here, so the binding shows nothing
                // instead of receiving an exception.
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
            return statusText;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way, so a two-way binding that writes back through this converter
            // throws.
            throw new NotSupportedException();
        }
    }
}
