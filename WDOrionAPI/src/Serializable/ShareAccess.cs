using System.Runtime.Serialization;

namespace WDOrionAPI.Serializable
{
    /// <summary>
    /// One user's access to a share: "RW" or "RO".
    /// </summary>
    [DataContract]
    public class ShareAccess
    {
        [DataMember(Name = "user_id")]
        public string UserId { get; set; }

        [DataMember(Name = "user_name")]
        public string UserName { get; set; }

        [DataMember(Name = "access")]
        public string Access { get; set; }
    }
}
