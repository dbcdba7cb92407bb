namespace WinWELNEFENClient.Provisioning
{
    /// <summary>
    /// One device of a linkedDevices reply (ProvisioningResult.devices).
    /// </summary>
    public class Devices
    {
        public string deviceId { get; set; }
        public string deviceName { get; set; }
        public string createTime { get; set; }
    }
}
