/*
 * Event arguments that carry one settable message string to event handlers.
 */
using System;

namespace WinWELNEFENCommon.Utilities
{
    public class ExceptionEventAgrs :EventArgs
    {
       public ExceptionEventAgrs(string message)
        { Message = message; }
        public string Message { get; set; }
    }
}
