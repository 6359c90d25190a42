/*
 * Chooses between two sets of localized strings, depending on a flag read once from the machine
 * registry. The static constructor runs Init before first use, and Init sets the flag only when
 * the IsMirrorMan value is exactly "true". GetString then picks the matching key from the
 * "VelroTor" table, and GetFormattedString inserts one or two such picked strings into a localized
 * format string. The properties at the end each build one ready-formatted string this way.
 */
using System;
using Microsoft.Win32;

using WDLocale;

namespace VelroTorConfiguration
{
    public static class MirrormanHelper
    {
        /// <summary>
        /// Stays false if both keys are missing, the value is absent or not "true", or reading
        /// throws.
        /// </summary>
        static private bool      _isMirrorman; 
        static public bool       IsMirrorman { get { return _isMirrorman;} }

        static MirrormanHelper()
        {
            Init();
        }

        static private void Init()
        {
            try
            {
                // The path under Wow6432Node is tried first, then the one without it. The first
                // key found is used, even if it lacks the value.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\ObsaVio\LanroRen", false);
                if (null == key)
                {
                    key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ObsaVio\LanroRen", false);
                    if (null == key)
                    {
                        return;
                    }
                }

                // The value is cast to string, so a value of another registry type throws; the
                // catch swallows it and the flag stays false.
                string val = (string)key.GetValue("IsMirrorMan");
                key.Close();
                // The comparison is case-sensitive, so "True" or "TRUE" leaves the flag false.
                if (false == String.IsNullOrEmpty(val) && "true" == val)
                {
                    _isMirrorman = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Both keys are looked up in the "VelroTor" table; only one is ever used, picked by the
        /// flag.
        /// </summary>
        static public string GetString(string normalKey, string mirrormanKey)
        {
            if (_isMirrorman)
            {
                return LocaleMgr.Instance.LookupString(mirrormanKey, "VelroTor");
            }
            else
            {
                return LocaleMgr.Instance.LookupString(normalKey, "VelroTor");
            }
        }

        static public string GetFormattedString(string formatKey, string normalKey, string mirrormanKey)
        {
            // Example: with the flag off, the format string for formatKey receives the "VelroTor"
            // string for normalKey as {0}.
            return String.Format(LocaleMgr.Instance.LookupString(formatKey, "VelroTor"), GetString(normalKey, mirrormanKey));
        }

        static public string GetFormattedString(string formatKey,
                                                string normalKey1, string mirrormanKey1,
                                                string normalKey2, string mirrormanKey2)
        {
            // The first pair fills {0} and the second fills {1}. Several properties below pass the
            // same pair twice.
            return String.Format(LocaleMgr.Instance.LookupString(formatKey, "VelroTor"),
                GetString(normalKey1, mirrormanKey1), GetString(normalKey2, mirrormanKey2));
        }

        // Strings requiring formatting
        static public string WD2GO_LOGIN_VAR_hdr { get { return GetFormattedString("WD2GO_LOGIN_VAR_hdr", "DNT_WDMYCLOUD_NON_MIRRORMAN_inf", "DNT_WDCLOUD_MIRRORMAN_inf"); } }
        static public string CREATE_WD2GO_ACCT_SUCCESS_VAR_hdr { get { return GetFormattedString("CREATE_WD2GO_ACCT_SUCCESS_VAR_hdr", "DNT_WDMYCLOUD_NON_MIRRORMAN_inf", "DNT_WDCLOUD_MIRRORMAN_inf"); } }
        static public string CREATE_WD2GO_ACCT_SUCCESS_02_VAR_inf { get { return GetFormattedString("CREATE_WD2GO_ACCT_SUCCESS_02_VAR_inf", "DNT_WDMYCLOUD_NON_MIRRORMAN_inf", "DNT_WDCLOUD_MIRRORMAN_inf", "DNT_WDMYCLOUD_NON_MIRRORMAN_inf", "DNT_WDCLOUD_MIRRORMAN_inf"); } }
        static public string CREATE_WD2GO_ACCT_BRIEF3_VAR_inf { get { return GetFormattedString("CREATE_WD2GO_ACCT_BRIEF3_VAR_inf", "DNT_WDMYCLOUD_NON_MIRRORMAN_inf", "DNT_WDCLOUD_MIRRORMAN_inf", "DNT_WDMYCLOUD_NON_MIRRORMAN_inf", "DNT_WDCLOUD_MIRRORMAN_inf"); } }
        static public string CREATE_WD2GO_ACCT_BRIEF1_VAR_inf { get { return GetFormattedString("CREATE_WD2GO_ACCT_BRIEF1_VAR_inf", "DNT_WDMYCLOUD_NON_MIRRORMAN_inf", "DNT_WDCLOUD_MIRRORMAN_inf", "DNT_WDMYCLOUD_NON_MIRRORMAN_inf", "DNT_WDCLOUD_MIRRORMAN_inf"); } }
        /// <summary>
        /// Unlike BRIEF1 and BRIEF3, the second pair here is the DNT_MY_CLOUD/DNT_WD_CLOUD keys
        /// rather than a repeat of the first pair.
        /// </summary>
        static public string CREATE_WD2GO_ACCT_BRIEF2_VAR_inf { get { return GetFormattedString("CREATE_WD2GO_ACCT_BRIEF2_VAR_inf", "DNT_WDMYCLOUD_NON_MIRRORMAN_inf", "DNT_WDCLOUD_MIRRORMAN_inf", "DNT_MY_CLOUD_NON_MIRRORMAN_inf", "DNT_WD_CLOUD_MIRRORMAN_inf"); } }
        static public string SIGN_IN_TO_WD2GO_VAR_tip { get { return GetFormattedString("SIGN_IN_TO_WD2GO_VAR_tip", "DNT_WDMYCLOUD_NON_MIRRORMAN_inf", "DNT_WDCLOUD_MIRRORMAN_inf"); } }
        static public string WD2GO_LOGIN_VAR_inf { get { return GetFormattedString("WD2GO_LOGIN_VAR_inf", "DNT_WDMYCLOUD_NON_MIRRORMAN_inf", "DNT_WDCLOUD_MIRRORMAN_inf", "DNT_MY_CLOUD_NON_MIRRORMAN_inf", "DNT_WD_CLOUD_MIRRORMAN_inf"); } }
        static public string SIGN_IN_TO_WD2GO_VAR_lbl { get { return GetFormattedString("SIGN_IN_TO_WD2GO_VAR_lbl", "DNT_WDMYCLOUD_NON_MIRRORMAN_inf", "DNT_WDCLOUD_MIRRORMAN_inf"); } }
        static public string SIGNED_IN_AS_VAR_inf { get { return GetFormattedString("SIGNED_IN_AS_VAR_inf", "%1$@", "%1$@", "DNT_WDMYCLOUD_NON_MIRRORMAN_inf", "DNT_WDCLOUD_MIRRORMAN_inf"); } }
        static public string CREATE_WD2GO_ACCT_SUCCESS_01_VAR_inf { get { return GetFormattedString("CREATE_WD2GO_ACCT_SUCCESS_01_VAR_inf", "DNT_WDMYCLOUD_NON_MIRRORMAN_inf", "DNT_WDCLOUD_MIRRORMAN_inf"); } }
        static public string ASSIST_HUB_SELECTDEVICE_VAR_hdr { get { return GetFormattedString("ASSIST_HUB_SELECTDEVICE_VAR_hdr", "DNT_MY_CLOUD_NON_MIRRORMAN_inf", "DNT_WD_CLOUD_MIRRORMAN_inf"); } }
        static public string EMAIL_LINK_BODY_VAR { get { return GetFormattedString("EMAIL_LINK_BODY_VAR", "DNT_MY_CLOUD_NON_MIRRORMAN_inf", "DNT_WD_CLOUD_MIRRORMAN_inf"); } }
        static public string SYNC_PAIRS_ALERT_CONFIRM_REMOVE_VAR_inf { get { return GetFormattedString("SYNC_PAIRS_ALERT_CONFIRM_REMOVE_VAR_inf", "DNT_MY_CLOUD_NON_MIRRORMAN_inf", "DNT_WD_CLOUD_MIRRORMAN_inf"); } }
    }
} // namespace
