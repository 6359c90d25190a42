namespace VelroTor.SyncOps
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using VelroTor.DeviceInfo;
    using VelroTor.SyncInfo.Configuration;

    using VelroTorDataContracts;
    using VelroTorDataContracts.DeviceInfo;

    /// <summary>
    /// The user the service syncs for, with the sync devices of the user's configuration.
    /// </summary>
    public class SyncUser
    {
        #region properties
        /// <summary>
        /// The user's id (the SID on Windows, else the user name).
        /// </summary>
        public String UserID { get; private set; }
        #endregion

        #region CC's
        public SyncUser()
        {
            UserID = ServiceEndpoint.UserId;
        }
        #endregion

        #region public methods
        /// <summary>
        /// The configured sync devices.
        /// </summary>
        /// <param name="configPath">The folder of the user's sync data</param>
        public IEnumerable<SyncDevice> GetSyncDevices(String configPath)
        {
            VelroTorUserConfiguration configuration = VelroTorUserConfiguration.GetVelroTorConfiguration();
            return configuration.Devices.Select(x => new SyncDevice(VelroTorDeviceFactory.Create(configPath, x))).ToArray();
        }

        /// <summary>
        /// The sync device of a device (by its ID) as configured, or null when it is not a sync
        /// device.
        /// </summary>
        public SyncDevice GetSyncDevice(VelroTorDevice device, String configPath)
        {
            DeviceElement element = VelroTorUserConfiguration.GetVelroTorConfiguration().Devices[device.ID];
            return null == element ? null : new SyncDevice(VelroTorDeviceFactory.Create(configPath, element));
        }
        #endregion
    }
}
