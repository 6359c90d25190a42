using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WDAppPlugin
{
    /// <summary>
    /// The string tables that LocaleFactory makes. A table is the file
    /// CommonLocaleFolder\&lt;locale folder&gt;\&lt;culture&gt;\&lt;table name&gt;.txt with one KEY=text line a
    /// string; CommonLocaleFolder is Locale beside WDAppPlugin.dll.
    /// </summary>
    internal class Locale : ILocale
    {
        #region Fields
        private const string DefaultCulture = "en-US";
        private readonly object syncroot = new object();
        private readonly NameValueCollection resources;
        private readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        #endregion

        #region Constructor
        public Locale(NameValueCollection resources)
        {
            // A null collection means no folders, so no cultures are found and CultureName becomes
            // en-US.
            this.resources = resources ?? new NameValueCollection();
            CommonLocaleFolder = Path.Combine(Path.GetDirectoryName(typeof(Locale).Assembly.Location), "Locale");
            string current = CultureInfo.CurrentUICulture.Name;
            // The UI culture is kept only if some locale folder has a subfolder of exactly that
            // name; otherwise en-US.
            CultureName = GetCultures().Any(c => c.Name == current) ? current : DefaultCulture;
        }
        #endregion

        #region ILocale Members
        public string CommonLocaleFolder { get; private set; }

        public string CultureFolder
        {
            get
            {
                return CultureName;
            }
        }

        public string CultureName { get; set; }

        public CultureInfo[] GetCultures()
        {
            var cultures = new List<CultureInfo>();
            // Keys are locale folders; a culture found under several of them is listed once.
            foreach (string folder in resources.AllKeys)
            {
                string path = Path.Combine(CommonLocaleFolder, folder);
                if (!Directory.Exists(path))
                {
                    continue;
                }
                foreach (string cultureFolder in Directory.GetDirectories(path))
                {
                    try
                    {
                        CultureInfo culture = CultureInfo.GetCultureInfo(Path.GetFileName(cultureFolder));
                        if (!String.IsNullOrEmpty(culture.Name) && !cultures.Contains(culture))
                        {
                            cultures.Add(culture);
                        }
                    }
                    catch (Exception)
                    {
                        // Not a culture's folder.
                    }
                }
            }
            return cultures.ToArray();
        }

        public string LookupString(string key, string resourceName)
        {
            // Order: CultureName's tables, then en-US's, each across every folder mapped to
            // resourceName. The first hit wins, and a key found nowhere comes back as itself.
            foreach (string culture in new string[] { CultureName, DefaultCulture })
            {
                foreach (string folder in resources.AllKeys.Where(f => resources[f] == resourceName))
                {
                    string text;
                    if (GetTable(Path.Combine(CommonLocaleFolder, folder, culture ?? DefaultCulture, resourceName + ".txt")).TryGetValue(key, out text))
                    {
                        return text;
                    }
                }
            }
            return key;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Reads a string table once; a missing file is an empty table.
        /// </summary>
        private Dictionary<string, string> GetTable(string file)
        {
            // The lock makes each file read once even with concurrent lookups; a file missing at
            // first stays an empty table.
            lock (syncroot)
            {
                Dictionary<string, string> table;
                if (!tables.TryGetValue(file, out table))
                {
                    table = new Dictionary<string, string>();
                    if (File.Exists(file))
                    {
                        foreach (string line in File.ReadAllLines(file))
                        {
                            int separator = line.IndexOf('=');
                            // Split at the first '='; lines without one or starting with it are
                            // skipped. The key is trimmed, the text kept as is, and a repeated key
                            // keeps its last text: "TITLE = A=B" gives " A=B".
                            if (separator > 0)
                            {
                                table[line.Substring(0, separator).Trim()] = line.Substring(separator + 1);
                            }
                        }
                    }
                    tables[file] = table;
                }
                return table;
            }
        }
        #endregion
    }
}
