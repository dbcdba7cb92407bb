/*
 * Turns a WPF Visibility into a boolean that is true only for Collapsed, for bindings that flow
 * from source to target.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Converters
{
    internal class VisibilityToInvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = false;
            try
            {
                // Visible and Hidden both give false; a null or non-Visibility value makes the
                // unboxing cast throw, which is logged and also yields false.
                if ((System.Windows.Visibility)value == System.Windows.Visibility.Collapsed)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message.ToString()));
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
