using System.Runtime.Serialization;

namespace WDOrionAPI.Concrete
{
    /// <summary>
    /// The folders and files directly in a folder on the device.
    /// </summary>
    [DataContract]
    public class DirListing
    {
        [DataMember(Name = "directories")]
        public MetaDirectoryInfo[] Directories { get; set; }

        [DataMember(Name = "files")]
        public MetaFileInfo[] Files { get; set; }
    }
}
