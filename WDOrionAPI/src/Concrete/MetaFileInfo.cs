using System.Runtime.Serialization;

namespace WDOrionAPI.Concrete
{
    /// <summary>
    /// A file on the device.
    /// </summary>
    [DataContract]
    public class MetaFileInfo : MetaDirectoryInfo
    {
        [DataMember(Name = "size")]
        public ulong Size { get; set; }
    }
}
