using System.Collections.Specialized;

namespace WDAppPlugin
{
    /// <summary>
    /// Makes the plug-ins' string tables.
    /// </summary>
    public static class LocaleFactory
    {
        #region Methods
        /// <summary>
        /// Creates the locale of a plug-in.
        /// </summary>
        /// <param name="resources">Each locale folder (relative to CommonLocaleFolder) with the
        /// name of the string table it holds</param>
        /// <returns>The locale</returns>
        public static ILocale CreateLocale(NameValueCollection resources)
        {
            return new Locale(resources);
        }
        #endregion
    }
}
