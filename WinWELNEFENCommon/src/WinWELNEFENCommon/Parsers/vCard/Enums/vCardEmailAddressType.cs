namespace WinWELNEFENCommon.Parsers.vCard.Enums
{
    /// <summary>
    /// The TYPE of an EMAIL line in a contact card; Internet, the vCard default, is 0.
    /// </summary>
    public enum vCardEmailAddressType
    {
        Internet = 0,
        Home = 1,
        Work = 2
    }
}
