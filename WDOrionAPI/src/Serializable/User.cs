using System.Runtime.Serialization;

namespace WDOrionAPI.Serializable
{
    /// <summary>
    /// A user account on the device.
    /// </summary>
    [DataContract]
    public class User
    {
        [DataMember(Name = "user_id")]
        public string UserId { get; set; }

        [DataMember(Name = "user_name")]
        public string UserName { get; set; }

        [DataMember(Name = "full_name")]
        public string FullName { get; set; }

        /// <summary> True when the account has a password. </summary>
        [DataMember(Name = "is_password")]
        public bool IsPassword { get; set; }

        [DataMember(Name = "is_admin")]
        public bool IsAdmin { get; set; }
    }
}
