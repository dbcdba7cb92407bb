/*
 * Holds one e-mail entry of a parsed vCard: its type, address and preferred flag.
 */
using WinWELNEFENCommon.Parsers.vCard.Enums;

namespace WinWELNEFENCommon.Parsers.vCard
{
    public class vCardEmailAddress
    {
        public vCardEmailAddressType EmailType { get; set; }
        public string Email { get; set; }
        public bool IsPreferred { get; set; }
    }
}
