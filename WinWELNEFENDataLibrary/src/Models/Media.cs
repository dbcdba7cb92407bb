/*
 * Plain data holders for media. MediaDimensions carries a height and width, and MediaItem combines
 * a file and thumbnail location, attachment type, sender and conversation ids, contact and MIME
 * details, and row and column position and span values. MediaItem also exposes its own type
 * through IDragable.
 */
using System;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENDataLibrary.Models;

namespace WinWELNEFENDataLibrary.Models
{
    public sealed class MediaDimensions
    {
        public MediaDimensions() { }

        public int Height { get; set; }
        public int Width { get; set; }
    }

    public sealed class MediaItem : IDragable
    {
        public MediaItem() { }

        public int ID { get; set; }
        public int LocalConversationID { get; set; }
        public AttachmentType MediaType { get; set; }
        public string ThumbnailPath { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public DateTime Date { get; set; }
        public string SenderMDN { get; set; }
        /// <summary>
        /// Left null by the constructor until set.
        /// </summary>
        public MediaDimensions ThumbnailDimensions { get; set; }

        public int ColSpan { get; set; }
        public int RowSpan { get; set; }
        public int GridRow { get; set; }
        public int GridCol { get; set; }

        public string ConversationID { get; set; }
        public int MessageId { get; set; }
        public string ContactName { get; set; }
        public string ContactPicture { get; set; }
        public string MIMEDescription { get; set; }
        public string MIMEId { get; set; }

        /// <summary>
        /// Always typeof(MediaItem), whatever the instance holds.
        /// </summary>
        public Type ObjectType
        {
            get
            {
                return typeof(MediaItem);
            }
        }
    }
}
