/*
 * Turns a value into its boolean negation for WPF bindings, in both directions. Convert and
 * ConvertBack use the same rule, so a negated binding can be written back through the same
 * converter.
 */
using System;
using System.Windows.Data;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Converters
{
    public sealed class BooleanNegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool output = false;
            try
            {
                // Returns false only when value is the boolean true; false, null or any non-bool
                // value gives true. The cast runs only after the is-check succeeds.
                output = !(value is bool) || !((bool)value);
            }
            catch (Exception exc)
            {

                Logger.Log(new LogEntry(exc.Message.ToString()));
            }
            return output;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool output = false;

            try
            {
                // Same rule as Convert: a bound true comes back as false, and anything else comes
                // back as true.
                output = !(value is bool) || !((bool)value);
            }
            catch (Exception exc)
            {

                Logger.Log(new LogEntry(exc.Message.ToString()));
            }
            return output;
        }
    }
}
