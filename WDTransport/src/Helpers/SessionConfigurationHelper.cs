namespace WDTransport.Helpers
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using WDTransport.Factories;

    /// <summary>
    /// Reads and writes the settings of a session: the appSettings of a configuration file
    /// "&lt;Identifier&gt;.config" (':' and '-' become '.') in the configuration folder. Each read
    /// loads the file anew, so sessions on the same device see each other's writes.
    /// </summary>
    public static class SessionConfigurationHelper
    {
        private const string EmptyConfiguration = "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings /></configuration>";

        /// <summary>
        /// Sessions of one device share its file: an open or a read must not see a save half written.
        /// </summary>
        private static readonly object FileLock = new object();

        /// <summary>
        /// Open the configuration of <paramref name="session"/> in <paramref name="configPath"/>,
        /// creating an empty one first when there is none.
        /// </summary>
        public static Configuration CreateOrOpenSessionConfiguration(string configPath, ISession session)
        {
            string name = session.Identifier.Replace(':', '.')
                                            .Replace('-', '.')
                                            .Replace("{", string.Empty)
                                            .Replace("}", string.Empty)
                                            .Replace("\\", string.Empty)
                                            .Replace("/", string.Empty)
                                            .Replace("?", string.Empty);
            string path = Path.Combine(configPath, name + ".config");
            lock (FileLock)
            {
                if (!File.Exists(path))
                {
                    Directory.CreateDirectory(configPath);
                    File.WriteAllText(path, EmptyConfiguration);
                }
                ExeConfigurationFileMap map = new ExeConfigurationFileMap() { ExeConfigFilename = path };
                return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            }
        }

        /// <summary>
        /// Load the settings of <paramref name="configuration"/> from its file.
        /// </summary>
        public static XDocument ReadConfiguration(Configuration configuration)
        {
            return ReadConfiguration(configuration.FilePath);
        }

        /// <summary>
        /// Load the settings of the configuration file <paramref name="path"/>.
        /// </summary>
        public static XDocument ReadConfiguration(string path)
        {
            lock (FileLock)
            {
                return XDocument.Load(path);
            }
        }

        /// <summary>
        /// The value of <paramref name="key"/>, or <paramref name="defaultValue"/> when it is not set.
        /// </summary>
        public static string GetValue(XDocument configuration, string key, string defaultValue)
        {
            XElement setting = Find(configuration, key);
            return setting != null ? (string)setting.Attribute("value") : defaultValue;
        }

        /// <summary>
        /// Set <paramref name="key"/> to <paramref name="value"/>.
        /// </summary>
        public static void SetValue(XDocument configuration, string key, string value)
        {
            XElement setting = Find(configuration, key);
            if (setting == null)
            {
                XElement appSettings = configuration.Root.Element("appSettings");
                if (appSettings == null)
                {
                    appSettings = new XElement("appSettings");
                    configuration.Root.Add(appSettings);
                }
                setting = new XElement("add", new XAttribute("key", key));
                appSettings.Add(setting);
            }
            setting.SetAttributeValue("value", value);
        }

        /// <summary>
        /// Write the settings to the file of <paramref name="configuration"/>.
        /// </summary>
        public static void SaveConfiguration(Configuration configuration, XDocument document)
        {
            lock (FileLock)
            {
                document.Save(configuration.FilePath);
            }
        }

        private static XElement Find(XDocument configuration, string key)
        {
            XElement appSettings = configuration.Root.Element("appSettings");
            return appSettings == null ? null : appSettings.Elements("add").FirstOrDefault(x => string.Equals((string)x.Attribute("key"), key));
        }
    }
}
