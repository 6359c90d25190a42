/*
 * Reads the version of the installed MSI product through msi.dll, then checks once a day whether
 * an update is offered for it and, if so, sends a software-update notification. The constructor
 * fills the static SoftwareID and ProductVersion before it starts the timer, so every check, and
 * the update dialog opened from the notification's action, uses the values of the most recent
 * instance. The timer fires first after 30 seconds and then every 24 hours. Each check runs on a
 * thread-pool thread and logs any failure rather than stopping the timer.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using DorraTia;
using WDAppPlugin;
using WDLog;
using WDNotify.Factories;

namespace WDNotifyVelroTor
{
    class SoftwareUpdate : IDisposable
    {
        //UINT __stdcall MsiEnumRelatedProducts(    LPCTSTR lpUpgradeCode, 
        //                                          DWORD dwReserved, DWORD iProductIndex, LPTSTR lpProductBuf );
        [DllImport("msi.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "MsiEnumRelatedProducts")]
        static extern uint MsiEnumRelatedProducts(
            string strUpgradeCode, 
            int reserved, 
            int iIndex,
            [Out] StringBuilder sbProductCode
            );

        //UINT __stdcall MsiGetProductInfo(   LPCTSTR szProduct, LPCTSTR szProperty, 
        //                                    LPTSTR lpValueBuf, DWORD* pcchValueBuf);
        [DllImport("msi.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "MsiGetProductInfo")]
        static extern int MsiGetProductInfo(
            string product, 
            string property,
            [Out] StringBuilder valueBuf,
            ref int len);

        const int ERROR_SUCCESS = 0;

        /// <summary>
        /// Static so VelroTorNotificationAction can read these values; each new instance overwrites
        /// them.
        /// </summary>
        public static string SoftwareID = string.Empty;
        public static string ProductVersion = string.Empty;

        #region IDisposable Members

        /// <summary>
        /// Stops further checks; a check already running on the timer is not waited for.
        /// </summary>
        public void Dispose()
        {
            this.updateCheckTimer.Dispose();
        }

        #endregion

        #region Software Update

        /// <summary>
        /// Looks up only the first product (index 0) registered under the upgrade code and reads
        /// its VersionString. Returns null when no related product is found or the property read
        /// fails. The len passed in is the buffer size of 255 characters.
        /// </summary>
        private Version GetInstalledVersion(string upgradeCode)
        {
            Version installedVersion = null;
            var relatedProducts = new StringBuilder(255); // Guid Length +2: {00000000-0000-0000-0000-000000000000}
            var valueBuf = new StringBuilder(255); // Version Length x.x.x
            int len = 255;
            if (MsiEnumRelatedProducts(upgradeCode, 0, 0, relatedProducts) == ERROR_SUCCESS)
            {
                if (MsiGetProductInfo(relatedProducts.ToString(), "VersionString", valueBuf, ref len) == ERROR_SUCCESS)
                {
                    // Throws if the version string cannot be parsed; the constructor catches it.
                    installedVersion = new Version(valueBuf.ToString());
                }
            }

            return installedVersion;
        }

        private Timer updateCheckTimer;

        public SoftwareUpdate()
        {
            // Get DALMEVIA Software ID.
            SoftwareID = DllAppSettings.GetAppSetting("UpdateSWID");
            // On a 64-bit Windows the UpdateSWID64 setting replaces the one just read.
            if (Environment.Is64BitOperatingSystem)
                SoftwareID = DllAppSettings.GetAppSetting("UpdateSWID64");

            // Fallback used when no installed MSI version is found.
            ProductVersion = "1.0.0";

            try
            {
                // Try to get installed MSI version first
                var upgradeCode = DllAppSettings.GetAppSetting("UpgradeCode");
                var setupVersion = GetInstalledVersion(upgradeCode);
                if (null != setupVersion)
                {
                    ProductVersion = string.Format("{0}.{1}.{2}", setupVersion.Major, setupVersion.Minor, setupVersion.Build);
                }
            }
            catch (Exception ex)
            {
                // Without Windows Installer (msi.dll), or with a version it cannot parse, the
                // product keeps version 1.0.0 and the daily check still starts.
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Logger.LogError(ex.Message, source, ex);
            }

            // Created with no due time, so the callback does not run until Change below.
            this.updateCheckTimer = new Timer((x) =>
            {
                OnCheckForUpdate();
            }
            );

            // First check 30 seconds after construction, then once a day.
            updateCheckTimer.Change(new TimeSpan(0, 0, 30), new TimeSpan(1, 0, 0, 0));
        }

        private void OnCheckForUpdate()
        {
            try
            {
                string productVer;
                // productVer receives the version offered as the update; it is used only when
                // bUpdate is true.
                bool bUpdate = UpdateMgr.Instance.IsUpdateAvailable(SoftwareID, ProductVersion, out productVer);

                if (bUpdate)
                {
                    VelroTorNotification notification = new VelroTorNotification();
                    notification.Category = "SOFTWAREUPDATE";
                    notification.Type = "SoftwareUpdate";
                    notification.ID = "VelroTorSoftwareUpdate";
                    notification.Name = LocaleMgr.Instance.LookupString("WD_SOFTWARE_UPDATE_win", "VelroTor");
                    notification.Description = String.Format(LocaleMgr.Instance.LookupString("AVAILABLE_FOR_UPDATE_inf", "VelroTor"),
                                                LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"),
                                                productVer);
                    notification.Time = DateTime.Now;
                    notification.IsEnabled = true;
                    // Left not visible so SendNotification asks the service whether desktop
                    // notifications are wanted before showing it.
                    notification.IsVisible = false;
                    notification.Persist = false;

                    VelroTorNotify.SendNotification(notification);
                }
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Logger.LogError(ex.Message, source, ex);
            }
        }

        #endregion
    }
}
