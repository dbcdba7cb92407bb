using System;

namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// An entry of a conversation's message list: a message or the day header above it, ordered by date.
    /// </summary>
    public interface IMessageDateTime : IComparable<IMessageDateTime>
    {
        DateTime Date { get; }
    }
}
