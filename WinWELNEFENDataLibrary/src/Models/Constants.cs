/*
 * Holds string constants for the library: upper-case name strings, three mixed-case PIN message
 * metadata field names and bubble brush names, plus two static helpers. GetBrushNames builds an
 * ordered list from a subset of the solid brush constants, and GetEnableSSL hands back the
 * EnableSSL string. Because these are const fields, each value is copied into every assembly that
 * reads it at compile time, so changing a value means rebuilding those callers too.
 */
using System.Collections.Generic;
namespace WinWELNEFENDataLibrary.Models
{
    /// <summary>
    /// Static and never instantiated; every member is a compile-time constant or a method returning
    /// data built from them.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Each value in this group is its member name in upper case, e.g. DeviceId is "DEVICEID";
        /// exact string comparisons depend on that spelling, not on the member name.
        /// </summary>
        public const string MDN = "MDN";
        public const string DeviceId = "DEVICEID";
        public const string LoginToken = "LOGINTOKEN";
        public const string EnableSSL = "ENABLESSL";
        public const string ServerURL = "SERVERURL";
        public const string ServerPort = "SERVERPORT";
        public const string NickName = "NICKNAME";    
        public const string MaxMessages = "MAXMESSAGES";
        public const string RootAttachmentPath = "ROOTATTACHMENTPATH";
        public const string ConnectionString = "CONNECTIONSTRING";
        public const string LastPinGeneratingTime = "LASTPINGENERATINGTIME";
        public const string AutoreplyLastModifiedTime = "AUTOREPLYLASTMODIFIEDTIME";
        public const string AddressBookServerURL = "ADDRESSBOOKSERVERURL";
        public const string ProvisionURL = "PROVISIONURL";
        public const string LastCheckUpdateDateTime = "LASTCHECKUPDATEDATETIME";
        public const string LastPinGeneratingCount = "LASTPINGENERATINGCOUNT";
        public const string IsDeviceDisconnected = "ISDEVICEDISCONNECTED";
        public const string BrowseOffline = "BROWSEOFFLINE";

        /// <summary>
        /// Internal, so only code inside this assembly can use these two, unlike the public
        /// constants around them.
        /// </summary>
        internal const string IsAppActivated = "ISAPPACTIVATED";
        internal const string NewMessageCount = "NEWMESSAGECOUNT";
 #region PINMessageMetaData Field
        /// <summary>
        /// Unlike the upper-case group above, these three values keep the mixed case of their
        /// member names, e.g. Severity is "Severity".
        /// </summary>
        public const string Severity = "Severity";
        public const string TTL = "TTL";
        public const string CheckUpdate = "CheckUpdate";
#endregion

        /// <summary>
        /// Only the string value matters to comparisons: renaming a member keeps its value, while
        /// editing a value changes it for every caller once rebuilt.
        /// </summary>
        public const string DoNotShowBUAMessage = "DONOTSHOWBUAMESSAGE";
        public const string IsNotificationOn = "ISNOTIFICATIONON";
        public const string IsReceiveMsgSoundOn = "ISRECEIVEMSGSOUNDON";
        public const string IsSendMsgSoundOn = "ISSENDMSGSOUNDON";
        public const string IsSignatureOn = "ISSIGNATUREON";
        public const string SignatureMsg = "SIGNATUREMSG";
        public const string AddressBookLastUpdateDateTime = "ADDRESSBOOKLASTUPDATEDATETIME";
        public const string CurrentAppVersion = "CURRRENTAPPVERSION";
        #region Assigned Constant for Colors

        /// <summary>
        /// Each brush constant holds its own member name as its value; none of this non-solid set
        /// appears in the GetBrushNames list.
        /// </summary>
        public const string DefaultBlueBubbleBrush = "DefaultBlueBubbleBrush";
        public const string SkyBlueBubbleBrush = "SkyBlueBubbleBrush";
        public const string DarkBlueBubbleBrush = "DarkBlueBubbleBrush";
        public const string LightBlueBubbleBrush = "LightBlueBubbleBrush";

        public const string DefaultRedBubbleBrush = "DefaultRedBubbleBrush";
        public const string OrangeBubbleBrush = "OrangeBubbleBrush";
        public const string DarkYellowBubbleBrush = "DarkYellowBubbleBrush";
        public const string LemonYellowBubbleBrush = "LemonYellowBubbleBrush";
        public const string DarkGreenBubbleBrush = "DarkGreenBubbleBrush";
        public const string GreenBubbleBrush = "GreenBubbleBrush";
        public const string SapGreenBubbleBrush = "SapGreenBubbleBrush";
        public const string LightGreenBubbleBrush = "LightGreenBubbleBrush";
        public const string DarkPinkBubbleBrush = "DarkPinkBubbleBrush";
        public const string LightPinkBubbleBrush = "LightPinkBubbleBrush";
        public const string BrownBubbleBrush = "BrownBubbleBrush";
        public const string LightBrownBubbleBrush = "LightBrownBubbleBrush";
        public const string VioletBubbleBrush = "VioletBubbleBrush";
        public const string LavenderBubbleBrush = "LavenderBubbleBrush";
        public const string BlackBubbleBrush = "BlackBubbleBrush";
        public const string GrayBubbleBrush = "GrayBubbleBrush";
        public const string LightGrayBubbleBrush = "LightGrayBubbleBrush";

        //New brushes to support more vibrant colors
        public const string DarkRedSolidBubbleBrush = "DarkRedSolidBubbleBrush";
        /// <summary>
        /// Declaring a solid brush here does not add it to GetBrushNames, whose list is written out
        /// by hand and leaves out this one and BlueSolidBubbleBrush.
        /// </summary>
        public const string RedSolidBubbleBrush = "RedSolidBubbleBrush";

        public const string OrangeSolidBubbleBrush = "OrangeSolidBubbleBrush";
        public const string LightOrangeSolidBubbleBrush = "LightOrangeSolidBubbleBrush";

        public const string YellowSolidBubbleBrush = "YellowSolidBubbleBrush";

        public const string LightGreenSolidBubbleBrush = "LightGreenSolidBubbleBrush";
        public const string MintGreenSolidBubbleBrush = "MintGreenSolidBubbleBrush";
        public const string GreenSolidBubbleBrush = "GreenSolidBubbleBrush";
        public const string TealSolidBubbleBrush = "TealSolidBubbleBrush";

        public const string LightBlueSolidBubbleBrush = "LightBlueSolidBubbleBrush";
        public const string BlueSolidBubbleBrush = "BlueSolidBubbleBrush";
        public const string DarkBlueSolidBubbleBrush = "DarkBlueSolidBubbleBrush";

        public const string PurpleSolidBubbleBrush = "PurpleSolidBubbleBrush";
        public const string LavenderSolidBubbleBrush = "LavenderSolidBubbleBrush";

        public const string PinkSolidBubbleBrush = "PinkSolidBubbleBrush";
        public const string LightPinkSolidBubbleBrush = "LightPinkSolidBubbleBrush";

        public const string LightBrownSolidBubbleBrush = "LightBrownSolidBubbleBrush";
        public const string BrownSolidBubbleBrush = "BrownSolidBubbleBrush";

        public const string BlackSolidBubbleBrush = "BlackSolidBubbleBrush";
        public const string GraySolidBubbleBrush = "GraySolidBubbleBrush";
        public const string LightGraySolidBubbleBrush = "LightGraySolidBubbleBrush";
        #endregion
        /// <summary>
        /// Builds a new list on every call, so a caller may change it without affecting others; it
        /// holds 19 names in written order, from DarkRedSolidBubbleBrush to
        /// LightGraySolidBubbleBrush.
        /// </summary>
        public static List<string> GetBrushNames()
        {
            return new List<string>() { 
            DarkRedSolidBubbleBrush, 
            OrangeSolidBubbleBrush, LightOrangeSolidBubbleBrush,
            YellowSolidBubbleBrush,
             LightGreenSolidBubbleBrush, MintGreenSolidBubbleBrush,GreenSolidBubbleBrush, TealSolidBubbleBrush,
             LightBlueSolidBubbleBrush,DarkBlueSolidBubbleBrush,
             PurpleSolidBubbleBrush,LavenderSolidBubbleBrush,
             PinkSolidBubbleBrush,LightPinkSolidBubbleBrush,
             LightBrownSolidBubbleBrush,BrownSolidBubbleBrush,
             BlackSolidBubbleBrush, GraySolidBubbleBrush, LightGraySolidBubbleBrush};

        }

        /// <summary>
        /// Returns the constant itself, the string "ENABLESSL", not any on or off value; no state
        /// is read, so every call gives the same string.
        /// </summary>
        public static string GetEnableSSL()
        {
            return EnableSSL;
        }
    }
}
