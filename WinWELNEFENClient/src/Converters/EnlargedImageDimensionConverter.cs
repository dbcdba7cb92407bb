/*
 * Turns an image file path into a fixed display length for an enlarged view, chosen from the
 * image's orientation and the requested dimension. The binding supplies the path as the value and
 * "Width" or another string as the parameter. The image is loaded from disk only to compare its
 * width and height, then disposed. Any case without a fixed size returns double.NaN.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Security.Cryptography;
using System.Globalization;
using System.Drawing;
using System.Drawing.Imaging;
using WinWELNEFENCommon.Utilities;
namespace WinWELNEFENClient.Converters
{
    class EnlargedImageDimensionConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double returnVal = double.NaN;
            string parameterStr = System.Convert.ToString(parameter);
            string valueToConvert = System.Convert.ToString(value);
            try
            {
                if (!string.IsNullOrEmpty(valueToConvert))
                {
                    if (!string.IsNullOrEmpty(parameterStr))
                    {
                        try
                        {
                            // A missing or unreadable file throws here and the empty catch
                            // swallows it, so the result stays NaN.
                            System.Drawing.Image im = System.Drawing.Image.FromFile(valueToConvert);
                            // Width is fixed only for landscape images, e.g. 800x600 gives 620,
                            // while portrait or square keep NaN. Any other parameter counts as
                            // height: portrait gives 548, landscape or square 434.
                            if (parameterStr == "Width")
                            {
                                if (im.Width > im.Height)
                                {
                                    returnVal = 620;
                                }
                            }
                            else
                            {
                                if (im.Height > im.Width)
                                {
                                    returnVal = 548;
                                }
                                else
                                {
                                    returnVal = 434;
                                }
                            }
                            im.Dispose();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
            return returnVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
