/*
 * Holds a numeric id, an info string and a logging flag that defaults to false.
 */
namespace WDManifest
{
	public class AnalyticsInfo : IAnalyticsInfo
	{
		public long ID { get; set; }

		public string Info { get; set; }

		public bool LogInfo { get; set; }
		
		public AnalyticsInfo(long id, string info, bool logInfo = false)
		{
			ID = id;
			Info = info;
			LogInfo = logInfo;
		}
	}
}
