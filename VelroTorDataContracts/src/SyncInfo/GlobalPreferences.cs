/*
 * Serializable global settings that hold only the sync devices, typed as VelroTorDevice so each
 * entry carries its sync pairs and user credentials.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using VelroTorDataContracts.DeviceInfo;

namespace VelroTorDataContracts.SyncInfo
{
    /// <summary>
    /// Encapsulates the VelroTor global settings
    /// </summary>
    [DataContract]
    public class GlobalPreferences : IVelroTorGlobalSettings
    {
        #region properties
        [DataMember]
        public IEnumerable<VelroTorDevice> SyncDevices { get; set; }
        #endregion  // properties
    }
}
