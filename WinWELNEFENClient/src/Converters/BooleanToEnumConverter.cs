/*
 * Lets a two-state control stand for one enum value: a value whose text matches the converter
 * parameter, ignoring case, shows as checked, and checking it parses the parameter into the target
 * enum type.
 */
using System;
using System.Windows.Data;

namespace WinWELNEFENClient.Converters
{
    public class BooleanToEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
                return false;

            var v = value.ToString();
            var p = parameter.ToString();
            return v.Equals(p, StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
                return null;

            // The cast needs a bool value, and the parameter must name a member of targetType,
            // because Enum.Parse matches names case-sensitively here.
            var b = (bool)value;
            var p = parameter.ToString();
            // A button being unchecked leaves the value alone, so only the newly checked button
            // sets the choice.
            if (b)
                return Enum.Parse(targetType, p);
            else
                return Binding.DoNothing;
        }
    }
}
