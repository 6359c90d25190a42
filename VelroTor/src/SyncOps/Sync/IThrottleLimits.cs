/*
 * A file size limit and a data rate limit, both settable unsigned 64-bit values.
 */
using System;

namespace VelroTor.SyncOps.Sync
{
    public interface IThrottleLimits
    {
        #region Properties

        UInt64 FileSizeLimit { get; set; }
        UInt64 DataRateLimit { get; set; }

        #endregion
    }
}
