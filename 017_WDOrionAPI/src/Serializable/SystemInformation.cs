using System.Runtime.Serialization;

namespace WDOrionAPI.Serializable
{
    /// <summary>
    /// Model, serial number, name and firmware version of the device.
    /// </summary>
    [DataContract]
    public class SystemInformation
    {
        [DataMember(Name = "model_name")]
        public string ModelName { get; set; }

        [DataMember(Name = "serial_number")]
        public string SerialNumber { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "firmware_version")]
        public string FirmwareVersion { get; set; }
    }
}
