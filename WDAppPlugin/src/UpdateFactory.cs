namespace WDAppPlugin
{
    /// <summary>
    /// Makes the software-update check.
    /// </summary>
    public static class UpdateFactory
    {
        #region Methods
        /// <summary>
        /// Creates the update check.
        /// </summary>
        /// <returns>The update check</returns>
        public static IUpdate CreateUpdate()
        {
            return new Update();
        }
        #endregion
    }
}
