namespace WinWELNEFENCommon.Parsers.vCard
{
    /// <summary>
    /// Holds one TEL entry from a parsed contact card.
    /// </summary>
    public class vCardPhone
    {
        public string PhoneNumber { get; set; }
    }
}
