using System;
using System.Runtime.Serialization;

namespace WDOrionAPI.Concrete
{
    /// <summary>
    /// A folder on the device. Times travel as milliseconds since 1970-01-01 UTC.
    /// </summary>
    [DataContract]
    public class MetaDirectoryInfo
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary> The '/'-separated path from the share name on. </summary>
        [DataMember(Name = "path")]
        public string Path { get; set; }

        [DataMember(Name = "modified")]
        public long ModifiedMs { get; set; }

        [DataMember(Name = "created")]
        public long CreatedMs { get; set; }

        public DateTime Modified
        {
            get { return Epoch.AddMilliseconds(ModifiedMs); }
            set { ModifiedMs = ToMs(value); }
        }

        public DateTime Created
        {
            get { return Epoch.AddMilliseconds(CreatedMs); }
            set { CreatedMs = ToMs(value); }
        }

        public static long ToMs(DateTime time)
        {
            return (long)(time.ToUniversalTime() - Epoch).TotalMilliseconds;
        }
    }
}
