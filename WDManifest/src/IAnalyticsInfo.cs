using System;

namespace WDManifest
{
    /// <summary>
    /// Info about a log pending upload to AWS S3
    /// </summary>
    public interface IAnalyticsInfo
    {
        /// <summary>
        /// The AnalyticsInfo ID.
        /// </summary>
        long ID { get; set; }

        /// <summary>
        /// Log payload that is waiting to be uploaded.
        /// </summary>
        string Info { get; set; }

        /// <summary>
        /// Marks whether this entry should also be written to the local log.
        /// </summary>
        Boolean LogInfo { get; set; }
    }
}
