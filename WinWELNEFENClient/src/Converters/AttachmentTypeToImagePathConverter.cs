using System;
using System.Windows;
using System.Globalization;
using System.Windows.Data;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Converters
{

    /// <summary>
    /// Converts an attachment type see WinWELNEFENDataLibrary.Enums.AttachmentType to the path of an Image which will be displayed to Display Thumbnail
    /// </summary>
    /// <remarks>Introduced in context of WP-688</remarks>
    public class AttachmentTypeToImagePathConverter : IValueConverter
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of class AttachmentTypeToImagePathConverter.
        /// </summary>
        public AttachmentTypeToImagePathConverter()
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Convert the attachment type to the path of its thumbnail image
        ///  </summary>
        /// <param name="value">Attachment type</param>
        /// <param name="targetType">targetType</param>
        /// <param name="parameter">parameter</param>
        /// <param name="culture">CultureInfo</param>
        /// <returns>the thumbnail image path, or null if there is none</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string imageUrl = null;

            try
            {                
                #region if the Attachment is Image or File or Video, Display the respective Thumbnail to be displayed

                // A null or wrongly typed value throws on unboxing. The exception is logged and
                // the method returns null.
                AttachmentType currentAttachmentType = (AttachmentType)value;

                switch (currentAttachmentType)
                {
                    // These are pack URIs into the WinWELNEFENClient assembly, so the images must be
                    // built into it as resources.
                    case AttachmentType.Audio: imageUrl = "/WinWELNEFENClient;component/Images/ic_missing_thumbnail_audio.png";
                        break;
                    case AttachmentType.Image: imageUrl = "/WinWELNEFENClient;component/Images/picture.png";
                        break;
                    case AttachmentType.Video: imageUrl = "/WinWELNEFENClient;component/Images/ic_missing_thumbnail_video.png";
                        break;
                    // File attachments get no thumbnail, and neither does any type not listed
                    // here, including LocationMap. Both return null.
                    case AttachmentType.File: break; //Do nothing
                }                

                #endregion if the Attachment is Image or File or Video, Display the respective Thumbnail to be displayed
            }
            catch (Exception exp)
            {
                Logger.Log(new LogEntry(exp.Message.ToString()));
            }

            return imageUrl;
        }


        /// <summary>
        /// Convert Back method. Throws NotImplementedException since its not used.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target Type.</param>
        /// <param name="parameter">parameter.</param>
        /// <param name="culture">CultureInfo.</param>
        /// <returns>None</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
