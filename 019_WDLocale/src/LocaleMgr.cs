using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace WDLocale
{
    /// <summary>
    /// Localized strings. A string table is a TMX file (translation units, each a tuid with one
    /// seg per language) under Locale\&lt;culture&gt;\&lt;application&gt;\ beside the program;
    /// every .tmx file of that folder belongs to the application's table. A culture without a
    /// table falls back to en-US, and a missing key gives the key itself.
    /// </summary>
    public class LocaleMgr
    {
        #region constants
        public const string DefaultCulture = "en-US";
        public const string LocaleFolderName = "Locale";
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
        /// The folder holding a folder per culture.
        /// </summary>
        public static string LocaleFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LocaleFolderName); }
        }
        #endregion

        #region public methods
        public string LookupString(string key, string appName)
        {
            return LookupString(key, CultureName, appName);
        }

        /// <summary>
        /// Looks a key up in the application's table of a culture, then in the en-US table.
        /// </summary>
        public string LookupString(string key, string cultureName, string appName)
        {
            string value = Lookup(key, cultureName, appName);
            if (value == null && !string.Equals(cultureName, DefaultCulture, StringComparison.OrdinalIgnoreCase))
            {
                value = Lookup(key, DefaultCulture, appName);
            }
            return value ?? key;
        }

        /// <summary>
        /// The text of an HRESULT, from the key "ERROR_0x" and its eight hex digits in the VelroTor
        /// table; empty when there is none.
        /// </summary>
        public static string GetErrorMessage(int hr, string cultureName)
        {
            string key = string.Format("ERROR_0x{0}", hr.ToString("X8"));
            string value = Instance.LookupString(key, cultureName, "VelroTor");
            return value == key ? string.Empty : value;
        }
        #endregion

        #region private methods
        private string Lookup(string key, string cultureName, string appName)
        {
            Dictionary<string, string> table = GetTable(cultureName, appName);
            string value;
            return table.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// Loads a table once; unreadable files are skipped.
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
                    string folder = Path.Combine(LocaleFolder, cultureName, appName);
                    if (Directory.Exists(folder))
                    {
                        foreach (string file in Directory.GetFiles(folder, "*.tmx").OrderBy(x => x))
                        {
                            try
                            {
                                LoadTmx(file, cultureName, table);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    _tables[id] = table;
                }
                return table;
            }
        }

        /// <summary>
        /// Reads each tu: its seg in the culture's language, else its first seg.
        /// </summary>
        private static void LoadTmx(string file, string cultureName, Dictionary<string, string> table)
        {
            XNamespace xml = XNamespace.Xml;
            XDocument doc = XDocument.Load(file);
            foreach (XElement tu in doc.Descendants("tu"))
            {
                string tuid = (string)tu.Attribute("tuid");
                if (string.IsNullOrEmpty(tuid))
                {
                    continue;
                }
                XElement tuv = tu.Elements("tuv").FirstOrDefault(x => string.Equals((string)x.Attribute(xml + "lang"), cultureName, StringComparison.OrdinalIgnoreCase))
                    ?? tu.Elements("tuv").FirstOrDefault();
                if (tuv != null && tuv.Element("seg") != null)
                {
                    table[tuid] = tuv.Element("seg").Value;
                }
            }
        }
        #endregion
    }
}
