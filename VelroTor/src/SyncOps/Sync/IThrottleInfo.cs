/*
 * Throttle state for a transfer on a session: the file size, the limits, whether to throttle, a
 * wait time, and the start, end and bytes processed. UpdateThrottleInfo takes a new start, end and
 * byte count and returns an IThrottleInfo.
 */
using System;

using WDTransport.Factories;

namespace VelroTor.SyncOps.Sync
{
    public interface IThrottleInfo
    {
        #region Properties
        
        ISession Session { get; }
        UInt64 FileSize { get; }
        Boolean ShouldThrottle { get; }
        IThrottleLimits Limits { get; set; }
        Int32 WaitTime { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        UInt64 BytesProcessed { get; set; }

        #endregion
        #region Functions

        IThrottleInfo UpdateThrottleInfo(DateTime startTime, DateTime endTime, UInt64 bytesProcessed);
        #endregion
    }
}
