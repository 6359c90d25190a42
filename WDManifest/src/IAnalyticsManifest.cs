using System;
using System.Collections.Generic;

namespace WDManifest
{
    public interface IAnalyticsManifest : IManifest
    {
        /// <summary>
        /// Store IAnalyticsInfo to the database. An insert that hits a constraint is dropped, not overwritten.
        /// </summary>
        /// <param name="info"></param>
        void InsertAnalyticsInfo(IAnalyticsInfo info);

        /// <summary>
        /// Get a pending stored log. It is already stripped of PII.
        /// </summary>
        /// <returns>Stored AnalyticsInfo, or null if none were stored to the database.</returns>
        IAnalyticsInfo GetAnalyticsInfo();

        /// <summary>
        /// Removes a stored log after it has been uploaded.
        /// </summary>
        void DeleteAnalyticsInfo(Int64 id);

        void ClearFileBuckets();
        /// <summary>
        /// Adds the count to the bucket for this size and host type.
        /// </summary>
        void UpdateFileBucket(BucketTypes bucketType, HostTypes hostType, UInt64 count);
        IEnumerable<IFileBucket> GetFileBuckets();
        void ClearBytesTransfers();
        /// <summary>
        /// Hour is a string key; bytes accumulate per host type within that hour.
        /// </summary>
        void UpdateBytesTransfer(String hour, HostTypes hostType, UInt64 bytes);
        IEnumerable<IBytesTransfer> GetBytesTransfers();
    }
}
