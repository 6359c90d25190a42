namespace VelroTor.SyncService
{
    using System;

    /// <summary>
    /// Raises the IVelroTor events to the clients that subscribed to them.
    /// </summary>
    public class VelroTorEvents : IVelroTorEvents, IDisposable
    {
        #region public methods
        public static VelroTorEvents GetInstance()
        {
            // Each call returns a new instance; the events go through the static
            // SubscriptionManager.
            return new VelroTorEvents();
        }

        public void OnDevicesChanged()
        {
            // The event is named by a string, so renaming the method does not change what is
            // fired.
            SubscriptionManager<IVelroTorEvents>.FireEvent("OnDevicesChanged");
        }

        public void OnSyncPairsChanged()
        {
            SubscriptionManager<IVelroTorEvents>.FireEvent("OnSyncPairsChanged");
        }

        public void OnConflicts(uint count)
        {
            SubscriptionManager<IVelroTorEvents>.FireEvent("OnConflicts", count);
        }

        public void OnPing()
        {
            SubscriptionManager<IVelroTorEvents>.FireEvent("OnPing");
        }

        /// <summary>
        /// Holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
    }
}
