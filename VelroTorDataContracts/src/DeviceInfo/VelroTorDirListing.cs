using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VelroTorDataContracts.DeviceInfo
{
    /// <summary>
    /// A class that contains a listing of directories and files.
    /// </summary>
    [DataContract]
    public class VelroTorDirListing
    {
        /// <summary>
        /// Neither list has an initializer, so either may be null when not supplied.
        /// </summary>
        [DataMember]
        public List<VelroTorDirectory> Directories { get; set; }
        [DataMember]
        public List<VelroTorFile> Files { get; set; }
    }
}
