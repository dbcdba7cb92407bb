using System;

namespace WinWELNEFENDataLibrary.Models
{
    /// <summary>
    /// Names the message an event is about (a removed attachment's message, a forwarded one).
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(Message message)
        {
            Message = message;
        }

        public Message Message { get; private set; }
    }
}
