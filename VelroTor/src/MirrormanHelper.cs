/*
 * Reads a registry flag once, on first use of the class, and uses it to choose between two
 * localized string keys.
 */
namespace VelroTor
{
    using Microsoft.Win32;
    using System;
    using WDLocale;
    using WDLog;

    public static class MirrormanHelper
    {
        static bool _isMirrorman = false;

        static MirrormanHelper()
        {
            Init();
        }

        static void Init()
        {
            try
            {
                // The 32-bit registry view under Wow6432Node is tried first, then the native path.
                // If neither key exists, the flag stays false.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\ObsaVio\LanroRen", false);

                if (key == null)
                {
                    key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ObsaVio\LanroRen", false);
                    if (key == null)
                    {
                        return;
                    }
                }

                string value = (string)key.GetValue(@"IsMirrorMan");
                key.Close();

                // Only the exact string "true" sets the flag. Other casing, a missing value or any
                // exception, including a non-string value failing the cast, leaves it false.
                if (!string.IsNullOrEmpty(value) && value == @"true")
                {
                    _isMirrorman = true;
                }
            }
            catch
            {
            }
        }

        public static bool IsMirrorman
        {
            get { return _isMirrorman; }
        }

        public static string GetString(string normalKey, string mirrormanKey)
        {
            if (_isMirrorman)
            {
                return WDLocale.LocaleMgr.Instance.LookupString(mirrormanKey, "VelroTor");
            }

            return WDLocale.LocaleMgr.Instance.LookupString(normalKey, "VelroTor");
        }

        public static string GetFormattedString(string formatKey, string normalKey, string mirrormanKey)
        {
            // The chosen variant string is inserted into the format found by formatKey, so that
            // format is expected to contain a {0} placeholder.
            return String.Format(WDLocale.LocaleMgr.Instance.LookupString(formatKey, "VelroTor"), GetString(normalKey, mirrormanKey));
        }
    }
}
