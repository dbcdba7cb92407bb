/*
 * Converts an image path string into a WPF Visibility, so an image element is shown only when a
 * path is set. Any non-empty string yields Visible, the empty string keeps Collapsed, and
 * converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Converters
{
    class ImagePathToVisibilityConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            
            Visibility _visibility = Visibility.Collapsed;

            // A value that isn't a string fails the cast, is logged, and leaves the result
            // Collapsed.
            try
            {
                if ((string)value != string.Empty)
                {
                    _visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }

            return _visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
