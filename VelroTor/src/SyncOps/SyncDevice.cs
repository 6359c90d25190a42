namespace VelroTor.SyncOps
{
    using System;
    using System.Collections.Generic;

    using VelroTorDataContracts.DeviceInfo;
    using VelroTorDataContracts.SyncInfo;

    /// <summary>
    /// A configured sync device and its sync pairs.
    /// </summary>
    public class SyncDevice
    {
        #region CC's
        /// <summary>
        /// The device is not checked for null; ID and SyncPairs read through it.
        /// </summary>
        public SyncDevice(VelroTorDevice device)
        {
            Device = device;
        }
        #endregion

        #region properties
        public VelroTorDevice Device { get; private set; }

        public String ID
        {
            get { return Device.ID; }
        }

        public List<SyncPair> SyncPairs
        {
            // No copy is made here; this returns what Device.SyncPairs returns.
            get { return Device.SyncPairs; }
        }
        #endregion
    }
}
