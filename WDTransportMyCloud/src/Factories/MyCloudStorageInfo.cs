using WDTransport.Factories;

namespace WDTransportMyCloud.Factories
{
	/// <summary>
	/// The storage of a device not yet logged in to: nothing known, so both capacities read 0.
	/// </summary>
	public class MyCloudStorageInfo : IStorageInfo
	{
		public ulong TotalCapacity
		{
			get { return 0; }
		}

		public ulong FreeCapacity
		{
			get { return 0; }
		}
	}
}
