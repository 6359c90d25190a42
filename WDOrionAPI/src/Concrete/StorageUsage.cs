using System.Runtime.Serialization;

namespace WDOrionAPI.Concrete
{
    /// <summary>
    /// Capacity and bytes in use of the device's volume.
    /// </summary>
    [DataContract]
    public class StorageUsage
    {
        [DataMember(Name = "size")]
        public ulong Size { get; set; }

        [DataMember(Name = "usage")]
        public ulong Usage { get; set; }
    }
}
