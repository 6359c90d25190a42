namespace WDAppPlugin
{
    /// <summary>
    /// The software-update check, made by UpdateFactory.CreateUpdate.
    /// </summary>
    public interface IUpdate
    {
        #region Methods
        /// <summary>
        /// Asks the update server whether a newer version of a product is out.
        /// </summary>
        /// <param name="softwareId">The product's software id</param>
        /// <param name="version">The installed version</param>
        /// <param name="newVersion">The newest version, or empty</param>
        /// <returns>true if the newest version is above the installed one</returns>
        bool IsUpdateAvailable(string softwareId, string version, out string newVersion);

        /// <summary>
        /// Shows the user the update of a product, or that it is up to date.
        /// </summary>
        /// <param name="appName">The product's name</param>
        /// <param name="softwareId">The product's software id</param>
        /// <param name="version">The installed version</param>
        void PresentUpdateDialog(string appName, string softwareId, string version);
        #endregion
    }
}
