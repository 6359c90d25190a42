namespace WDUPnP
{
    /// <summary>
    /// A device found on the local network, as its UPnP description tells it.
    /// </summary>
    public class Device
    {
        /// <summary> The address the device answered from. </summary>
        public string IP { get; set; }

        public string UDN { get; set; }
        public string DeviceType { get; set; }
        public string FriendlyName { get; set; }
        public string ModelName { get; set; }
        public string ModelNumber { get; set; }
        public string SerialNumber { get; set; }
    }
}
