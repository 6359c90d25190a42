using System;

namespace WDAppPlugin
{
    /// <summary>
    /// The update check that UpdateFactory makes; it asks UpdateServer for a product's newest version.
    /// </summary>
    internal class Update : IUpdate
    {
        #region IUpdate Members
        public bool IsUpdateAvailable(string softwareId, string version, out string newVersion)
        {
            newVersion = UpdateServer.GetLatestVersion(softwareId) ?? string.Empty;
            return newVersion.Length > 0 && new Version(newVersion) > new Version(version);
        }

        /// <summary>
        /// The dialog is a line on the host's console.
        /// </summary>
        public void PresentUpdateDialog(string appName, string softwareId, string version)
        {
            string newVersion;
            if (IsUpdateAvailable(softwareId, version, out newVersion))
            {
                Console.WriteLine("{0}: version {1} is available (installed: {2}).", appName, newVersion, version);
            }
            else
            {
                Console.WriteLine("{0} {1} is up to date.", appName, version);
            }
        }
        #endregion
    }
}
