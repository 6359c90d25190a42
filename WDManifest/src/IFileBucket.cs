using System.Collections.Generic;

namespace WDManifest
{
    /// <summary>
    /// Count of files in one size bucket, split by host type.
    /// </summary>
    public interface IFileBucket
    {
        BucketTypes BucketType { get; set; }

        Dictionary<HostTypes, ulong> HostTypeCounts { get; set; }

        /// <summary>
        /// Set FileBucket HostType value
        /// </summary>
        /// <param name="hostType"></param>
        /// <param name="count"></param>
        void SetCount(HostTypes hostType, ulong count);
    }
}
