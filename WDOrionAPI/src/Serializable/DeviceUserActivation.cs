using System.Runtime.Serialization;

namespace WDOrionAPI.Serializable
{
    /// <summary>
    /// The device user the portal gives for an activation code.
    /// </summary>
    [DataContract]
    public class DeviceUserActivation
    {
        [DataMember(Name = "device_user_id")]
        public string DeviceUserId { get; set; }

        [DataMember(Name = "device_user_auth")]
        public string DeviceUserAuth { get; set; }
    }
}
