using WDTransport.Factories;

namespace WDTransportMyCloud.Factories
{
	/// <summary>
	/// The change journal of a device session. The device keeps no journal, so changes are found
	/// by listing; the journal only ties to its session.
	/// </summary>
	public class MyCloudJournal : IJournal
	{
		public MyCloudJournal(MyCloudSession session)
		{
			Session = session;
		}

		public MyCloudSession Session { get; private set; }
	}
}
