using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WDLocale
{
    /// <summary>
    /// Localized strings. A string table is a text file of KEY=text lines named after its
    /// application, &lt;application&gt;.txt, in a culture's folder (e.g. en-US) anywhere under the
    /// folder Locale beside WDLocale.dll, e.g. Locale\DALMEVIA Sync\en-US\VelroTor.txt; the tables
    /// of one application and culture are read together. A culture without the key falls back to
    /// en-US, and a missing key gives the key itself.
    /// </summary>
    public class LocaleMgr
    {
        #region constants
        public const string DefaultCulture = "en-US";
        #endregion

        #region private vars
        private static readonly LocaleMgr _instance = new LocaleMgr();
        private readonly object _lock = new object();
        private readonly Dictionary<string, Dictionary<string, string>> _tables = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        #endregion

        #region CC's
        private LocaleMgr()
        {
            string name = CultureInfo.CurrentUICulture.Name;
            CultureName = string.IsNullOrEmpty(name) ? DefaultCulture : name;
        }
        #endregion

        #region properties
        public static LocaleMgr Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The user's culture, e.g. "en-US"; en-US where the system has none.
        /// </summary>
        public string CultureName { get; set; }

        /// <summary>
        /// The folder that holds the string tables.
        /// </summary>
        public static string LocaleFolder
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(LocaleMgr).Assembly.Location), "Locale"); }
        }

        /// <summary>
        /// The folder that holds the applications' string tables and pages (LocaleFolder).
        /// </summary>
        public static string CommonLocaleFolder
        {
            get { return LocaleFolder; }
        }

        /// <summary>
        /// The name of the user's culture's folders, e.g. "en-US".
        /// </summary>
        public string CultureFolder
        {
            get { return CultureName; }
        }

        /// <summary>
        /// The locale folder itself, where a page kept for every culture lies.
        /// </summary>
        public string LocaleDir
        {
            get { return LocaleFolder; }
        }

        /// <summary>
        /// The ISO 639-2 code of the user's language, e.g. "eng".
        /// </summary>
        public string ThreeLetterCode
        {
            get { return CultureInfo.GetCultureInfo(CultureName).ThreeLetterISOLanguageName; }
        }
        #endregion

        #region public methods
        public string LookupString(string key, string appName)
        {
            return LookupString(key, CultureName, appName);
        }

        /// <summary>
        /// Looks a key up in the application's tables of a culture, then of en-US.
        /// </summary>
        public string LookupString(string key, string cultureName, string appName)
        {
            foreach (string culture in new string[] { cultureName, DefaultCulture })
            {
                string value;
                if (GetTable(culture, appName).TryGetValue(key, out value))
                {
                    return value;
                }
            }
            return key;
        }

        /// <summary>
        /// The text of an HRESULT, from the key "ERROR_0x" and its eight hex digits in the VelroTor
        /// tables; empty when there is none.
        /// </summary>
        public static string GetErrorMessage(int hr, string cultureName)
        {
            string key = string.Format("ERROR_0x{0}", hr.ToString("X8"));
            string value = Instance.LookupString(key, cultureName, "VelroTor");
            return value == key ? string.Empty : value;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Reads the tables of an application and culture once; none gives an empty table.
        /// </summary>
        private Dictionary<string, string> GetTable(string cultureName, string appName)
        {
            string id = cultureName + "|" + appName;
            lock (_lock)
            {
                Dictionary<string, string> table;
                if (!_tables.TryGetValue(id, out table))
                {
                    table = new Dictionary<string, string>();
                    try
                    {
                        if (Directory.Exists(LocaleFolder))
                        {
                            var files = Directory.GetFiles(LocaleFolder, appName + ".txt", SearchOption.AllDirectories)
                                .Where(x => string.Equals(Path.GetFileName(Path.GetDirectoryName(x)), cultureName, StringComparison.OrdinalIgnoreCase))
                                .OrderBy(x => x);
                            foreach (string file in files)
                            {
                                foreach (string line in File.ReadAllLines(file))
                                {
                                    int separator = line.IndexOf('=');
                                    if (separator > 0)
                                    {
                                        table[line.Substring(0, separator).Trim()] = line.Substring(separator + 1);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    _tables[id] = table;
                }
                return table;
            }
        }
        #endregion
    }
}
