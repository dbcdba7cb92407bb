/*
 * Orders conversation view models through the non-generic IComparer so the conversation with the
 * newest last message comes first; conversations without a last message follow, and null or
 * non-conversation items go to the end.
 */
using System;
using System.Collections;

namespace WinWELNEFENClient.ViewModels
{
    public class ConversationSorter : IComparer
    {
        public int Compare(object x, object y)
        {
            // The as casts turn an object of any other type into null, so it sorts like null.
            ConversationViewModel first = x as ConversationViewModel;
            ConversationViewModel second = y as ConversationViewModel;
            if (first == null && second == null)
            {
                return 0;
            }
            if (first == null && second != null)
            {
                return 1;
            }
            if (first != null && second == null)
            {
                return -1 ;
            }
            if (first != null && second != null)
            {
                if (first.LastMessage == null && second.LastMessage == null)
                {
                    return 0;
                }
                if (first.LastMessage == null && second.LastMessage != null)
                {
                    return 1;
                }
                if (first.LastMessage != null && second.LastMessage == null)
                {
                    return -1;
                }
                else
                {
                    // The arguments are swapped to get descending order: if first's date is later,
                    // the result is negative and first sorts earlier.
                    return second.LastMessage.Message.Date.CompareTo(first.LastMessage.Message.Date);
                }
            }
            else
            {
                return 0;
            }
        }

    }
}
