namespace WinWELNEFENCommon.Parsers.vCard
{
    /// <summary>
    /// Holds one ADR entry from a parsed contact card (post office box and extended address are
    /// not kept).
    /// </summary>
    public class vCardDeliveryAddress
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
    }
}
