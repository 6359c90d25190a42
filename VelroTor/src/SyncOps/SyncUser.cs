namespace VelroTor.SyncOps
{
    using System;

    using VelroTor.DeviceInfo;
    using VelroTor.SyncInfo.Configuration;

    using VelroTorDataContracts;
    using VelroTorDataContracts.DeviceInfo;

    /// <summary>
    /// The user the service syncs for, with the sync devices of the user's configuration.
    /// </summary>
    public class SyncUser
    {
        #region public methods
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
