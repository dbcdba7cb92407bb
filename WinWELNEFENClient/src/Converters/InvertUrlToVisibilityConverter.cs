/*
 * Hides a bound element when the value's lowercased text contains "glympse.com" and shows it for
 * any other value, including null; conversion runs one way only.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;

namespace WinWELNEFENClient.Converters
{
    class InvertUrlToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && (value.ToString().ToLower()).Contains("glympse.com"))
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
