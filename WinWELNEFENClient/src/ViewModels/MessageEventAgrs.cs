using System;
using WinWELNEFENDataLibrary.Models;

namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// Names a message whose delivery status or saved attachment changed.
    /// </summary>
    public class MessageEventAgrs : EventArgs
    {
        public MessageEventAgrs(Message message)
        {
            Message = message;
        }

        public Message Message { get; private set; }
    }
}
