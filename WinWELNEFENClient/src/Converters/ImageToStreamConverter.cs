/*
 * Turns an image path from a binding into something an image source can use. Component pack paths
 * into the client assembly pass through unchanged, and files on disk are read fully into memory
 * and decoded into a BitmapImage. Empty input, a missing file or a decode failure falls back to
 * the bundled placeholder path. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.IO;
using System.Windows.Media.Imaging;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Converters
{
    class ImageToStreamConverter : IValueConverter
    {
        #region public methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BitmapImage _bitmapImage = null;
            // Convert.ToString maps null to an empty string, so a null binding value reaches the
            // placeholder branch below.
            string _value = System.Convert.ToString(value);

            try
            {

                if (!string.IsNullOrEmpty(_value))
                {
                    // Component pack paths, compared case-insensitively, name resources already
                    // built into the assembly, so they are handed back as they are instead of
                    // being looked up on disk.
                    if (!_value.StartsWith("/WinWELNEFENClient;component", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (File.Exists(_value))
                        {
                            try
                            {
                                // ReadAllBytes closes the file before decoding starts, and
                                // CacheOption OnLoad makes EndInit decode the whole image at once,
                                // so the bitmap does not keep the file on disk open.
                                MemoryStream _memoryStream = new MemoryStream(File.ReadAllBytes(_value));
                                _bitmapImage = new BitmapImage();
                                _bitmapImage.BeginInit();
                                _bitmapImage.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat;
                                _bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                                _bitmapImage.UriSource = null;
                                _bitmapImage.StreamSource = _memoryStream;
                                _bitmapImage.EndInit();
                            }
                            catch (Exception _exe)
                            {
                                Logger.Log(new LogEntry(string.Format("Unable to show image in MSB\n{0}", _exe.ToString())));
                                return "/Images/NoImage.png";

                            }
                        }
                        else
                        {
                            return "/Images/NoImage.png";
                        }
                    }
                    else
                        return _value;
                }
                else
                    return "/Images/NoImage.png";
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
            return _bitmapImage;

        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
