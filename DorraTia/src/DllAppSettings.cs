using System;
using System.Configuration;

namespace DorraTia
{
    internal class DllAppSettings
    {
        /// <summary>
        /// Loaded once and cached; stays null if the configuration could not be opened, and a later
        /// call retries.
        /// </summary>
        private static KeyValueConfigurationCollection _settings;

        // Version specific path (we need to read the app.config file of the plugin dll itself)
        public static string dllPath { get; set; }

        /// <summary>
        /// Get settings
        /// </summary>
        /// <returns>an instance of the app setting file, which contains all the settings config.
        /// These settings are not saved to the file on exit, unless you explicitly call its save file.</returns>
        public static KeyValueConfigurationCollection Settings
        {
            get
            {
                if (_settings == null)
                {
                    // Read settings file
                    Configuration config = ConfigurationManager.OpenExeConfiguration(dllPath);

                    // Get AppSettings
                    if (config != null)
                    {
                        _settings = config.AppSettings.Settings;
                    }
                }

                // Return settings
                return _settings;
            }
        }

        /// <summary>
        /// Use this function to get a specific app setting.
        /// </summary>
        /// <param name="key">contains the key in the app.config file.</param>
        /// <returns>a string containing the value based on the key</returns>
        public static string GetAppSetting(string key)
        {
            // Any failure, such as a missing key or null settings, yields an empty string rather
            // than an exception, so callers cannot tell a missing key from an empty value.
            try
            {
                // Return value
                return Settings[key].Value;
            }
            catch
            {
                // Error, return empty string
                return string.Empty;
            }
        }
    }
}
