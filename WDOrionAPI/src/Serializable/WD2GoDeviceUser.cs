using System.Runtime.Serialization;

namespace WDOrionAPI.Serializable
{
    /// <summary>
    /// A device user of a remote-access account, with its credentials.
    /// </summary>
    [DataContract]
    public class WD2GoDeviceUser
    {
        [DataMember(Name = "device_user_id")]
        public string DeviceUserId { get; set; }

        [DataMember(Name = "device_user_auth")]
        public string DeviceUserAuthCode { get; set; }

        [DataMember(Name = "device")]
        public RemoteDevice Device { get; set; }
    }
}
