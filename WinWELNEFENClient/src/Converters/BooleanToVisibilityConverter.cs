/*
 * Maps a boolean binding value to Visibility for one-way WPF bindings: true shows the element, and
 * false collapses it so it takes no layout space.
 */
#region Using Directives

using System;
using System.Windows.Data;
using System.Windows;

#endregion

namespace WinWELNEFENClient.Converters
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed bool, because null or any other type makes this cast
            // throw.
            if ((bool)value)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion

    }
}
