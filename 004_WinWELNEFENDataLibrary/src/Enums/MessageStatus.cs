namespace WinWELNEFENDataLibrary.Enums
{
    /// <summary>
    /// These are the MessageStatus enumerations mapped to Database values. 
    /// These values should not be changed.
    /// </summary>
    /// <remarks>
    /// The message being forwarded or replied to the client will be mapped into Database
    /// Status value as follows,
    /// PRESUBMIT = 8. IV should forward/reply
    /// SUBMITTED = 1, sets on Outgoing messages, 
    /// DELIVERD = 2, sets on Outgoing messages
    /// FAILED = 3, sets on Outgoing messages
    /// READ = 4, sets on Outgoing messages
    /// UNREAD = 5,	 sets on Incoming messages
    /// DELETED = 6, sets on Incoming/Outgoing messages
    /// SENT = 7 sets on Outgoing messages
    /// </remarks>
    public enum MessageStatus
    {
        /// <summary>
        /// Values come from their position: None is 0 and PreSubmit is 8, matching the stored
        /// database codes. Adding or reordering members changes the meaning of stored rows, so new
        /// members go only at the end.
        /// </summary>
        None,
        Submitted,
        Delivered,
        Failed,
        Read,
        Unread,
        Deleted,
        Sent,
        PreSubmit
    }
}
