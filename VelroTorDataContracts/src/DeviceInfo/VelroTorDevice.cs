using System.Collections.Generic;
using System.Runtime.Serialization;
using VelroTorDataContracts.SyncInfo;

namespace VelroTorDataContracts.DeviceInfo
{
    /// <summary>
    /// Derivation of the device class that is used to indicate the sync devices, and other user credentials
    /// </summary>
    [KnownType(typeof(User))]
    [KnownType(typeof(DeviceUser))]
    [DataContract]
    public class VelroTorDevice : Device, IVelroTorDevice
    {
        #region properties
        /// <summary>
        /// No initializer, so SyncPairs may be null both after construction and after
        /// deserialization.
        /// </summary>
        [DataMember]
        public List<SyncPair> SyncPairs { get; set; }
        [DataMember]
        public User User { get; set; }
        [DataMember]
        public DeviceUser DeviceUser { get; set; }
        /// <summary>
        /// Three separate credential sets are kept; each may be null independently.
        /// </summary>
        [DataMember]
        public DeviceUser VelroTorDeviceUser { get; set; }
        [DataMember]
        public DeviceUser WD2goDeviceUser { get; set; }
        #endregion  // properties
    }
}
