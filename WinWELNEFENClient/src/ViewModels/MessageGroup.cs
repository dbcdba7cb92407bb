/*
 * Holds a named message group that can be ordered by its Date against any IMessageDateTime item.
 */
using System;

namespace WinWELNEFENClient.ViewModels
{
    public class MessageGroup : IMessageDateTime, IComparable<IMessageDateTime>
    {
        public DateTime Date { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Sorts ascending by Date only and ignores Name, so groups with equal dates compare as 0.
        /// A null other returns 1, placing null before this group.
        /// </summary>
        public int CompareTo(IMessageDateTime other)
        {
            if (other == null)
                return 1;
            else
            {
                IMessageDateTime dateTime = other as IMessageDateTime;
                if (this.Date > dateTime.Date)
                    return 1;
                else if (this.Date < dateTime.Date)
                    return -1;
                else if (this.Date == dateTime.Date)
                    return 0;
                else
                    return 1;
            }
        }
    }
}
