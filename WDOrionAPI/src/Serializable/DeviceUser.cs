using System.Runtime.Serialization;

namespace WDOrionAPI.Serializable
{
    /// <summary>
    /// The portal's record of a device user and the device it belongs to.
    /// </summary>
    [DataContract]
    public class DeviceUser
    {
        [DataMember(Name = "device_user_id")]
        public string DeviceUserId { get; set; }

        [DataMember(Name = "device")]
        public RemoteDevice Device { get; set; }
    }
}
