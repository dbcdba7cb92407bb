/*
 * Maps a bool lock state to the label of the action on offer: true gives "Unlock Message", while
 * false or null gives "Lock Message".
 */
using System;
using System.Windows.Data;

namespace WinWELNEFENClient.Converters
{
    public class MessageToLockConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value == null)
                return "Lock Message";
            // A value that is not a bool makes this cast throw InvalidCastException.
            if ((bool)value == true)
                return "Unlock Message";
            return "Lock Message";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

}
