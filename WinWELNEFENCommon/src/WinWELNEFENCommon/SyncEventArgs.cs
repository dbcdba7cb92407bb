using System;
using System.Collections.Generic;

namespace WinWELNEFENCommon
{
    /// <summary>
    /// The events SyncManager raises. Each is raised only after what it names is saved in the
    /// database, so a handler reads the rows by these keys.
    /// </summary>
    public class FetchMessageEventArgs : EventArgs
    {
        public int uid;
        public string conversationID;
        /// <summary>
        /// 1 (urgent) for a message brought in by a push notification, else 0.
        /// </summary>
        public int priority;
        public bool bSeen;
        public bool bDeleted;
    }

    public class FetchConversationEventArgs : EventArgs
    {
        public string conversationID;
        public int highestUid;
        public int unreadCount;
    }

    /// <summary>
    /// The UIDs a push-driven sync brought in, raised before their FetchMessageEvents.
    /// </summary>
    public class XUpdateEventArgs : EventArgs
    {
        public List<int> uidList;
    }

    /// <summary>
    /// A typing notice: the sender's number, the conversation as the sender names it, and
    /// "TYPING=ON" or "TYPING=OFF".
    /// </summary>
    public class XTypeEventArgs : EventArgs
    {
        public string senderMdn;
        public string conversationID;
        public string XTypeMessage;
    }

    /// <summary>
    /// When the auto-reply was last changed on the server, in seconds since 1970 (UTC).
    /// </summary>
    public class AutoReplyChangedEventArgs : EventArgs
    {
        public long autoReplyChangedTime;
    }
}
