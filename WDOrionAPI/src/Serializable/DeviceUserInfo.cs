using System.Runtime.Serialization;

namespace WDOrionAPI.Serializable
{
    /// <summary>
    /// A device user: one client's (or a web user's) credentials for a user account on the device.
    /// Type is "sync" for a client and "webuser" for a remote-access web user.
    /// </summary>
    [DataContract]
    public class DeviceUserInfo
    {
        [DataMember(Name = "device_user_id")]
        public string DeviceUserId { get; set; }

        [DataMember(Name = "device_user_auth")]
        public string DeviceUserAuthCode { get; set; }

        [DataMember(Name = "user_id")]
        public string UserId { get; set; }

        [DataMember(Name = "user_name")]
        public string UserName { get; set; }

        [DataMember(Name = "device_reg_date")]
        public string DeviceRegDate { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "type_name")]
        public string TypeName { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "application")]
        public string Application { get; set; }

        [DataMember(Name = "active")]
        public string Active { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "dac")]
        public string DAC { get; set; }

        [DataMember(Name = "dac_expiration")]
        public string DACExpiration { get; set; }

        [DataMember(Name = "enable_wan_access")]
        public string EnableWanAccess { get; set; }
    }
}
