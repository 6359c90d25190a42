using System;
using WDTransport.Factories;
namespace VelroTor.SyncOps.Sync
{
    /// <summary>
    /// ThrottleInfo allows the user to specify how aggressively SyncEngine can use
    /// a high performance network interface (such as a Gigabit LAN/WAN).  By implementing
    /// IThrottleInfo one can use SyncEngine, for example, to do a sync in the background
    /// that won't impair any other network consumers (like streaming video).
    /// </summary>
    public class ThrottleInfo : IThrottleInfo
    {
        public IThrottleLimits Limits { get; set; }

        public int WaitTime { get; set; }

        /// <summary>
        /// Start Time of "Throttled Operation".
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// End Time of "Throttled Operation".
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Bytes Processed during "Throttled Operation".
        /// </summary>
        public ulong BytesProcessed { get; set; }
        
        /// <summary>
        /// Current Session for a Sync that is occurring that requires
        /// this information.
        /// </summary>
        public ISession Session { get; protected set; }        

        public ulong FileSize { get; protected set; }

        /// <summary>
        /// Throttle only when a data rate limit is set and the file is strictly larger than the
        /// size limit.
        /// </summary>
        public bool ShouldThrottle => Limits.DataRateLimit > 0
                                      && FileSize > Limits.FileSizeLimit;

        protected string _lastLogMsg = string.Empty;

        /// <summary>
        /// ThrottleInfo constructor.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="fileSize"></param>
        public ThrottleInfo(ISession session, ulong fileSize) {
            StartTime = EndTime = DateTime.Now;
            BytesProcessed = 0;
            WaitTime = 0;
            Session = session;
            FileSize = fileSize;
            // Zero limits stay in force unless the session is classified as WAN and supplies its
            // own values.
            Limits = new ThrottleLimits();
            GetThrottleLimits();
        }

        #region IThrottleInfo Implementation
        public IThrottleInfo UpdateThrottleInfo(DateTime startTime, DateTime endTime, ulong bytesProcessed) {
            StartTime = startTime;
            EndTime = endTime;
            BytesProcessed = bytesProcessed;
            GetThrottleLimits();
            GetWaitTime();

            return this;
        }
        #endregion

        protected void GetThrottleLimits() {
            var type = GetHostType();
            // Limits are read only for WAN hosts. LAN, public internet and unknown hosts keep
            // whatever limits were set before.
            if (type == WDManifest.HostTypes.WAN) {
                try {
                    Limits.FileSizeLimit = Session.FileSizeLimit;
                    Limits.DataRateLimit = Session.DataRateLimit;
                }
                catch {
                    // Session doesn't support limit (i.e. non-DALMEVIA User) or not found.
                    // No Throttling should be used in this case.
                }// try
            }// if
        }

        protected void GetWaitTime() {
            try {
                // With a zero rate, WaitTime is not recomputed and keeps its earlier value.
                if (Limits.DataRateLimit > 0) {
                    var elapsedTime = EndTime - StartTime;
                    // The time the bytes take at the limit. For example, 10,000,000 bytes at a
                    // limit of 1,000,000 gives 10.
                    double expectedElapsedTime = (double) BytesProcessed / Limits.DataRateLimit;
                    // Negative results clamp to zero, and the cast truncates. For example, 5
                    // expected minus 3.4 elapsed gives 1.
                    WaitTime = (int) Math.Max(0.0, expectedElapsedTime - elapsedTime.TotalSeconds);
                    if (WaitTime > 0) {
                        var msg = $"Throttling: expected elapsed time = {expectedElapsedTime}, wait time = {WaitTime}";
                        // Repeated identical messages across chunks are logged only once.
                        if (msg != _lastLogMsg) {
                            SyncLog.LogMessage(msg, null, SyncLog.LogType.Engine);
                            _lastLogMsg = msg;
                        }
                    }
                }
            }
            catch {
            }
        }

        protected WDManifest.HostTypes GetHostType()
        {
            WDManifest.HostTypes hostType = WDManifest.HostTypes.Unknown;
            var sessionMyCloud = Session as ISessionMyCloud;
            if (sessionMyCloud != null)
            {
                var isDnsHost = sessionMyCloud.Url.HostNameType == System.UriHostNameType.Dns;
                // A DNS host name maps to WAN when ConnectionType is 1, otherwise LAN. An IP or
                // other host form maps to PublicInternet.
                hostType = isDnsHost ? sessionMyCloud.ConnectionType == 1 ? WDManifest.HostTypes.WAN : WDManifest.HostTypes.LAN : WDManifest.HostTypes.PublicInternet;
            }
            return hostType;
        }
    }// ThrottleInfo
}// VelroTor.SyncOps.Sync
