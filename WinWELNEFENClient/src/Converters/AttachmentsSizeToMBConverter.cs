/*
 * Formats a byte count as a megabyte string for a one-way WPF binding. Values of zero or less, and
 * any value that is not a boxed long, give "0 MB"; the failed cast is logged, not thrown.
 */
using System;
using WinWELNEFENDataLibrary.Models;
using System.Windows.Data;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Converters
{
    public class AttachmentsSizeToMBConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string resultedValue = "0 MB";
            try
            {
                if ((long)value > 0)
                {
                    // The integer division drops any remainder before the decimal step: 1572864
                    // bytes gives 1536 KB, then 1536 / 1024 = 1.5, shown as "1.5 MB".
                    var sizeInKB = (Decimal)((long)value / 1024);
                    sizeInKB = Math.Round((sizeInKB / new Decimal(1024)), 2);
                    resultedValue = string.Format("{0} MB", sizeInKB);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }

            return resultedValue;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion

    }
}
