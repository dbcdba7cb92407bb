using System;
using System.Windows.Data;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Converters
{
    /// <summary>
    /// Maps an AttachmentSize to a pixel size for the UI; conversion is one-way only.
    /// </summary>
    public class ResolutionToSizeConverter : IValueConverter 
    {
        #region IValueConverter Members
       
        /// <summary>
        /// Converts the value to the desired target type for the UI to process.
        /// </summary>
        /// <param name="value">The value to be converted.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Stays 0 only when the value cannot be unboxed as AttachmentSize, such as null or
            // another type; the error is logged rather than thrown.
            int size = 0;
            try
            {
                AttachmentSize resolutionValue = (AttachmentSize)value;
                switch (resolutionValue)
                {
                    case AttachmentSize.Small:
                        size = 200;
                        break;
                    case AttachmentSize.Medium:
                        size = 300;
                        break;
                    case AttachmentSize.Large:
                        size = 400;
                        break;
                    // Any undefined enum value falls back to the Small size, 200.
                    default:
                        size = 200;
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
            return size;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
