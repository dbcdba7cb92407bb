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
        PreSubmit,
        // New client-side states, given explicit values so the aliases below cannot shift them.
        Incomplete = 9,
        Downloading = 10,
        DeliveredToCarrier = 11,
        SentToCarrier = 12,
        AckReceived = 13,

        // Other spellings used in the client, with the value of the stored status they name.
        FAILED = Failed,
        DeliveryFailed = Failed,
        DeliveredToDevice = Delivered,
        Pending = Submitted,
        OUTGOING_WAITING_FOR_RESPONSE = Submitted,
        Sending = PreSubmit,
        ToBeDelivered = PreSubmit,
        SendingToDevice = PreSubmit
    }
}
