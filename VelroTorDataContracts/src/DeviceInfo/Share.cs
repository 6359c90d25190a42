/*
 * Serializable share record that implements IShare with auto-properties. It adds a ShareAccess
 * member that is not part of the interface, so code holding only an IShare cannot reach it.
 */
using System;
using System.Runtime.Serialization;

namespace VelroTorDataContracts.DeviceInfo
{
    /// <summary>
    /// Class that represent a share
    /// </summary>
    [DataContract]
    public class Share : IShare
    {
        [DataMember]
        public String ShareName { get; set; }
        [DataMember]
        public String Description { get; set; }
        [DataMember]
        public UInt64 Size { get; set; }
        [DataMember]
        public Boolean RemoteAccess { get; set; }
        [DataMember]
        public Boolean PublicAccess { get; set; }
        [DataMember]
        public String MediaServing { get; set; }
        [DataMember]
        public String USBHandle { get; set; }
        /// <summary>
        /// Holds a single access entry, not a list, and is null until assigned or deserialized.
        /// </summary>
        [DataMember]
        public ShareAccess ShareAccess { get; set; }
    }
}
