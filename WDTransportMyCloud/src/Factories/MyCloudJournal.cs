using WDTransport.Factories;

namespace WDTransportMyCloud.Factories
{
	/// <summary>
	/// The change journal of a device session. The device keeps no journal, so changes are found
	/// by listing.
	/// </summary>
	public class MyCloudJournal : IJournal
	{
		public MyCloudJournal(MyCloudSession session)
		{
		}
	}
}
