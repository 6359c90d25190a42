/*
 * Serializable directory entry with a name, parent path, full path and transport path, and a
 * Modified value kept as an unparsed string. It holds data only and does no path checks.
 */
using System;
using System.Runtime.Serialization;

namespace VelroTorDataContracts.DeviceInfo
{
    /// <summary>
    /// A class that encapsulates a directory
    /// </summary>
    [DataContract]
    public class VelroTorDirectory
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
    }
}
