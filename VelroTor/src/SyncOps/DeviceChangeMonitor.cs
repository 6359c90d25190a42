namespace VelroTor.SyncOps
{
    using System;
    using System.Net.NetworkInformation;
    using System.Reflection;
    using System.Threading;

    using VelroTor.SyncService;

    /// <summary>
    /// Watches for devices coming back: a sync ends when its device goes offline or missing, so
    /// on each network change, and once a minute, the syncs that have ended are started again and
    /// clients are told that the devices may have changed.
    /// </summary>
    public static class DeviceChangeMonitor
    {
        #region private vars
        private static readonly object SyncRoot = new object();
        private static Timer _timer;
        #endregion

        #region public methods
        /// <summary>
        /// Starts the monitor; later calls do nothing.
        /// </summary>
        public static void Init()
        {
            lock (SyncRoot)
            {
                if (_timer != null)
                {
                    return;
                }
                _timer = new Timer(x => CheckDevices(false), null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
                try
                {
                    NetworkChange.NetworkAddressChanged += (s, e) => CheckDevices(true);
                    NetworkChange.NetworkAvailabilityChanged += (s, e) => CheckDevices(true);
                }
                catch (Exception ex)
                {
                    SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
                }
            }
        }
        #endregion

        #region private methods
        private static void CheckDevices(bool networkChanged)
        {
            try
            {
                SyncController.Instance.StartSync();
                if (networkChanged)
                {
                    using (VelroTorEvents events = VelroTorEvents.GetInstance())
                    {
                        events.OnDevicesChanged();
                    }
                }
            }
            catch (Exception ex)
            {
                SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
            }
        }
        #endregion
    }
}
