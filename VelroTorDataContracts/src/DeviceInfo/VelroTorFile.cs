using System;
using System.Runtime.Serialization;

namespace VelroTorDataContracts.DeviceInfo
{
    /// <summary>
    /// A class that encapsulates a file
    /// </summary>
    [DataContract]
    public class VelroTorFile
    {
        [DataMember]
        public String Name { get; set; }
        [DataMember]
        public String ParentPath { get; set; }
        [DataMember]
        public String FullPath { get; set; }
        [DataMember]
        public String TransportPath { get; set; }
        [DataMember]
        public String Modified { get; set; }
        /// <summary>
        /// Size is unsigned 64-bit, like Share.Size; Modified stays an unparsed string as in
        /// VelroTorDirectory.
        /// </summary>
        [DataMember]
        public UInt64 Size { get; set; }
    }
}
