// Stand-in for the maker's software-update server, which WDAppPlugin's update check asks for a
// product's newest version. It answers from the setting "UpdateServer.LatestVersion.<software id>"
// of the running program's config file (empty or missing: no update). Compiled into WDAppPlugin.dll.
using System.Configuration;

namespace WDAppPlugin
{
    /// <summary>
    /// Answers the update check.
    /// </summary>
    public static class UpdateServer
    {
        #region Methods
        /// <summary>
        /// The newest version of a product, or null.
        /// </summary>
        /// <param name="softwareId">The product's software id</param>
        public static string GetLatestVersion(string softwareId)
        {
            return ConfigurationManager.AppSettings["UpdateServer.LatestVersion." + softwareId];
        }
        #endregion
    }
}
