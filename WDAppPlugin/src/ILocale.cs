using System.Globalization;

namespace WDAppPlugin
{
    /// <summary>
    /// A plug-in's string tables, made by LocaleFactory.CreateLocale.
    /// </summary>
    public interface ILocale
    {
        #region Properties
        /// <summary>
        /// The folder that holds every application's locale folders.
        /// </summary>
        string CommonLocaleFolder { get; }

        /// <summary>
        /// The current culture's folder name inside a locale folder.
        /// </summary>
        string CultureFolder { get; }

        /// <summary>
        /// The current culture's name (e.g. en-US).
        /// </summary>
        string CultureName { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// The cultures that have string tables.
        /// </summary>
        CultureInfo[] GetCultures();

        /// <summary>
        /// The string of a key in a string table, in the current culture, else in en-US, else the
        /// key itself.
        /// </summary>
        /// <param name="key">The string's key</param>
        /// <param name="resourceName">The string table's name</param>
        string LookupString(string key, string resourceName);
        #endregion
    }
}
