/*
 * Turns a phone number into a display name for a one-way binding: the user's own number from
 * UserSettings.MDN becomes "Me", one fixed short number becomes a fixed sender label, and any
 * other value is shown as its text.
 */
using System;
using System.Windows.Data;

namespace WinWELNEFENClient.Converters
{
    public class ContactToMeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
              System.Globalization.CultureInfo language)
        {
            string s = System.Convert.ToString(value);
            try
            {
                if(value != null && value.ToString().Equals(WinWELNEFENDataLibrary.Models.UserSettings.MDN, StringComparison.InvariantCultureIgnoreCase))
                {
                    s = "Me";
                }

                // This check runs after the user's number, so its label wins if both match.
                if (value != null && value.ToString().Equals("5555", StringComparison.InvariantCultureIgnoreCase))
                {
                    s = "Dalradex Messages";
                }
            }
            catch (System.Exception ex)
            {
                // On error the value is logged and its plain text is still returned.
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message.ToString()));
            }
            return s;
        }
        // No need to implement converting back on a one-way binding 
        public object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotSupportedException();
        }

    }
}
