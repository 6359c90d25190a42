/*
 * Holds the rate and size limits ThrottleInfo reads from WAN sessions.
 */
namespace VelroTor.SyncOps.Sync
{
    public class ThrottleLimits : IThrottleLimits
    {
        /// <summary>
        /// Bytes per second; zero turns throttling off.
        /// </summary>
        public ulong DataRateLimit { get; set; }

        public ulong FileSizeLimit { get; set; }
    }// ThrottleLimits
}// VelroTor.SyncOps.Sync
