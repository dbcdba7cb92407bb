/*
 * Turns a file path bound in the UI into a BitmapImage for a web link preview by loading the
 * file's bytes from disk into memory. Empty values, paths that start with the application's own
 * component prefix, and paths to missing files all give null. A failure while decoding is logged
 * and also gives null, and conversion back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using WinWELNEFENCommon.Utilities;
using System.Windows;
using System.IO;

namespace WinWELNEFENClient.Converters
{
    class ImageToStreamConverterForWebLink : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BitmapImage image = null;
            // System.Convert.ToString turns a null value into an empty string, which takes the
            // null branch below.
            string data = System.Convert.ToString(value);
            try
            {
                if (!string.IsNullOrEmpty(data) )
                {
                    if (!data.StartsWith("/WinWELNEFENClient;component", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (File.Exists(data))
                        {

                            try
                            {
                                // The whole file is read into memory and, with CacheOption OnLoad,
                                // decoded during EndInit, so the finished image no longer needs
                                // the file on disk.
                                byte[] byteArray = File.ReadAllBytes(data);
                                MemoryStream stream = new MemoryStream(byteArray);

                                image = new BitmapImage();
                                image.BeginInit();
                                image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                                image.CacheOption = BitmapCacheOption.OnLoad;
                                image.UriSource = null;
                                image.StreamSource = stream;
                                image.EndInit();
                            }
                            catch (Exception exp)
                            {
                                Logger.Log(new LogEntry(string.Format("Unable to convert to stream for web link preview in converter\n{0}", exp.ToString())));
                                return null;
                            }
                        }
                        else return null;
                        
                    }
                    else return null;
                }
                else return null;
            }
            catch (Exception ex)
            {
                // Errors outside the decoding block are only logged, and whatever image was built
                // so far, possibly null, is returned.
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
            return image;
        }


        /// <summary>
        /// Only source-to-target binding is supported; calling this throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }


    }

}
