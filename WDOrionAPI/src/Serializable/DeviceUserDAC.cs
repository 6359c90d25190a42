using System.Runtime.Serialization;

namespace WDOrionAPI.Serializable
{
    /// <summary>
    /// The device activation code that the portal exchanges for a device user.
    /// </summary>
    [DataContract]
    public class DeviceUserDAC
    {
        [DataMember(Name = "dac")]
        public string Dac { get; set; }
    }
}
