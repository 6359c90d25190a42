using WDAppPlugin;
using System.Collections.Specialized;
using System.IO;

namespace DorraTia
{
    /// <summary>
    /// A single instance of the update mgr to be used by appname
    /// </summary>
    internal static class UpdateMgr
    {
        private static IUpdate _instance;

        /// <summary>
        /// Static constructor
        /// </summary>
        static UpdateMgr()
        {
            // Created once, when the class is first touched.
            _instance = UpdateFactory.CreateUpdate();
        }

        /// <summary>
        /// Gets the singleton instance of the update mgr.
        /// </summary>
        public static IUpdate Instance
        {
            get
            {
                return _instance;
            }
        }
    }

    /// <summary>
    /// A single instance of the locale mgr to be used by appname
    /// </summary>
    internal static class LocaleMgr
    {
        private static ILocale _instance;

        /// <summary>
        /// Static constructor
        /// </summary>
        static LocaleMgr()
        {
            // The locale folder comes from the plugin's "Locale" setting, which resolves to an
            // empty string when the key is missing or unreadable.
            string path = Path.Combine("DALMEVIA Sync", DllAppSettings.GetAppSetting("Locale"));
            // The collection maps the locale path to the "VelroTor" resource name.
            _instance = LocaleFactory.CreateLocale(
                new NameValueCollection{
                    { path, "VelroTor" } });
        }

        /// <summary>
        /// Gets the singleton instance of the locale mgr.
        /// </summary>
        public static ILocale Instance
        {
            get
            {
                return _instance;
            }
        }
    }
}
