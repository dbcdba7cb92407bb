using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Text.RegularExpressions;
using WinWELNEFENCommon.Utilities;




namespace WinWELNEFENClient.Converters
{

    /// <summary>
    /// Display-only formatting. ConvertBack always throws, so bind this one-way.
    /// </summary>
    public class MdnToFormattedPhoneNumberConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // A null value is shown as empty text.
            if (value == null)
            {
                return string.Empty;
            }


            string phNo = (string)value;
            try
            {

                // Values containing '@' are treated as addresses and returned unchanged.
                if (!phNo.Contains('@'))
                {

                    // All non-digits are stripped first. Only lengths 7, 10, 11 and over 11 get
                    // reformatted; any other length returns the bare digits, e.g. "+1 23" gives
                    // "123".
                    phNo = new Regex(@"\D").Replace(phNo, string.Empty); // If the mobilenumber is 9999999, This will convert the mobilenumber to ###-####
                    // Beyond 11 digits, only the first 11 are grouped and the rest are appended:
                    // "123456789012" becomes "(123) 456-7890 12".
                    if (phNo.Length == 7) return phNo = System.Text.RegularExpressions.Regex.Replace(phNo, @"(\d{3})(\d{4})", "$1-$2");

                    //If the mobilenumber is 9999999999, This will convert the mobilenumber to (###) ###-####
                    if (phNo.Length == 10) return phNo = System.Text.RegularExpressions.Regex.Replace(phNo, @"(\d{3})(\d{3})(\d{4})", "($1) $2-$3");

                    //If the mobilenumber is 19999999999, This will convert the mobilenumber to 1(###) ###-####
                    if (phNo.Length == 11) return phNo = System.Text.RegularExpressions.Regex.Replace(phNo, @"(\d{1})(\d{3})(\d{3})(\d{4})", "$1($2) $3-$4");

                    //If the mobilenumber is longer than 11 digits, This will convert the mobilenumber to (###) ###-#### #
                    if (phNo.Length > 11) return phNo = System.Text.RegularExpressions.Regex.Replace(phNo, @"(\d{3})(\d{3})(\d{4})(\d)", "($1) $2-$3 $4");
                }
            }
            
            catch(Exception exception)
            {
                Logger.Log(new LogEntry(exception.Message.ToString()));
            }

            // If formatting throws, this returns the value as far as it was processed, possibly
            // already stripped to digits.
            return phNo;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

}
