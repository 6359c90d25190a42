/*
 * Holds, for one bucket type, a count per host type in a dictionary that starts empty and can be
 * replaced whole through the property.
 */
namespace WDManifest
{
	public class FileBucket : IFileBucket
	{
		public BucketTypes BucketType { get; set; }

		public System.Collections.Generic.Dictionary<HostTypes, ulong> HostTypeCounts
		{
			get { return _hostTypeCounts; }

			set { _hostTypeCounts = value; }
		}

		private System.Collections.Generic.Dictionary<HostTypes, ulong> _hostTypeCounts = new System.Collections.Generic.Dictionary<HostTypes, ulong>();

		public FileBucket(BucketTypes bucketType)
		{
			BucketType = bucketType;
		}

		/// <summary>
		/// Overwrites an existing count for the host type instead of calling Add, which would throw
		/// on a duplicate key.
		/// </summary>
		public void SetCount(HostTypes hostType, ulong count)
		{
			if (HostTypeCounts.ContainsKey(hostType))
			{
				HostTypeCounts[hostType] = count;
				return;
			}

			HostTypeCounts.Add(hostType, count);
		}
	}
}
