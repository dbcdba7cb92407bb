using System.Collections.Generic;

namespace WinWELNEFENClient.Provisioning
{
    /// <summary>
    /// One JSON reply of the provisioning service as ProvisioningRequests deserializes it. Each
    /// call fills only its own members: status always, loginToken (loginPINToken), devices
    /// (linkedDevices), the autoReply* members (AssistantQuery), severity and TTL (checkUpdate).
    /// </summary>
    public class ProvisioningResult
    {
        public string status { get; set; }
        public string loginToken { get; set; }
        public List<Devices> devices { get; set; }
        public string autoReplyStatus { get; set; }
        public string autoReplyMsg { get; set; }
        public string autoReplyEndDate { get; set; }
        public List<string> autoReplyUsedMsgs { get; set; }
        public string severity { get; set; }
        public string TTL { get; set; }

        /// <summary>
        /// The status, which GetLoginPinTokenViewModel matches a welnefenProvisioning reply by.
        /// </summary>
        public override string ToString()
        {
            return status;
        }
    }
}
