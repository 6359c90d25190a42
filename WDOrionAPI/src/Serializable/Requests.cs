using System.Runtime.Serialization;

namespace WDOrionAPI.Serializable
{
    /// <summary> Body of a share creation: the share and the user given RW access to it. </summary>
    [DataContract]
    public class ShareRequest
    {
        [DataMember(Name = "share_name")]
        public string ShareName { get; set; }

        [DataMember(Name = "user_name")]
        public string UserName { get; set; }

        [DataMember(Name = "public_access")]
        public bool PublicAccess { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "media_serving")]
        public string MediaServing { get; set; }

        [DataMember(Name = "remote_access")]
        public bool RemoteAccess { get; set; }
    }

    /// <summary> Body of a device user change, of a web user creation and of a public link share. </summary>
    [DataContract]
    public class DeviceUserRequest
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "application")]
        public string Application { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "user_name")]
        public string UserName { get; set; }

        [DataMember(Name = "device_user_id")]
        public string DeviceUserId { get; set; }
    }

    /// <summary> Body of a remote-access account sign-in and of a device activation. </summary>
    [DataContract]
    public class AccountRequest
    {
        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "password")]
        public string Password { get; set; }

        [DataMember(Name = "dac")]
        public string Dac { get; set; }

        [DataMember(Name = "brand")]
        public string Brand { get; set; }
    }

    /// <summary> An answer that is one value: a public link share's hmac or a download URL. </summary>
    [DataContract]
    public class ValueAnswer
    {
        [DataMember(Name = "value")]
        public string Value { get; set; }
    }
}
