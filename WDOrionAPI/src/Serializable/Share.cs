using System.Linq;
using System.Runtime.Serialization;

namespace WDOrionAPI.Serializable
{
    /// <summary>
    /// A share on the device with the users that may reach it.
    /// </summary>
    [DataContract]
    public class Share
    {
        [DataMember(Name = "share_name")]
        public string ShareName { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary> Bytes used by the share. </summary>
        [DataMember(Name = "size")]
        public ulong Size { get; set; }

        [DataMember(Name = "remote_access")]
        public bool RemoteAccess { get; set; }

        [DataMember(Name = "public_access")]
        public bool PublicAccess { get; set; }

        [DataMember(Name = "media_serving")]
        public string MediaServing { get; set; }

        /// <summary> Set for a share on a USB drive. </summary>
        [DataMember(Name = "usb_handle")]
        public string USBHandle { get; set; }

        [DataMember(Name = "share_access")]
        public ShareAccess[] ShareAccesses { get; set; }

        /// <summary> The first access entry, or null. </summary>
        public ShareAccess ShareAccess
        {
            get { return ShareAccesses == null ? null : ShareAccesses.FirstOrDefault(); }
        }
    }
}
