using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace DorraTia
{
    /// <summary>
    /// Finds the installed product version through Windows Installer and checks once a day
    /// whether a newer release is out; the menu shows its update item while IsUpdateAvailable is
    /// set.
    /// </summary>
    class SoftwareUpdate : IDisposable
    {
        [DllImport("msi.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "MsiEnumRelatedProducts")]
        static extern uint MsiEnumRelatedProducts(string strUpgradeCode, int reserved, int iIndex, [Out] StringBuilder sbProductCode);

        [DllImport("msi.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "MsiGetProductInfo")]
        static extern int MsiGetProductInfo(string product, string property, [Out] StringBuilder valueBuf, ref int len);

        const int ERROR_SUCCESS = 0;

        #region Fields
        /// <summary>
        /// Static so the menu reads them without the instance; each new instance overwrites them.
        /// </summary>
        public static string SoftwareID = string.Empty;
        public static string ProductVersion = string.Empty;
        public static bool IsUpdateAvailable;

        private Timer updateCheckTimer;
        #endregion

        public SoftwareUpdate()
        {
            SoftwareID = DllAppSettings.GetAppSetting(Environment.Is64BitOperatingSystem ? "UpdateSWID64" : "UpdateSWID");
            ProductVersion = "1.0.0";
            try
            {
                // The installed MSI version comes first.
                var relatedProducts = new StringBuilder(255);
                var valueBuf = new StringBuilder(255);
                int len = 255;
                if (MsiEnumRelatedProducts(DllAppSettings.GetAppSetting("UpgradeCode"), 0, 0, relatedProducts) == ERROR_SUCCESS &&
                    MsiGetProductInfo(relatedProducts.ToString(), "VersionString", valueBuf, ref len) == ERROR_SUCCESS)
                {
                    var setupVersion = new Version(valueBuf.ToString());
                    ProductVersion = string.Format("{0}.{1}.{2}", setupVersion.Major, setupVersion.Minor, setupVersion.Build);
                }
            }
            catch (Exception e)
            {
                // Without Windows Installer the product keeps version 1.0.0.
                WDLog.Logger.LogError(e.Message, this.GetType().Name + ": " + MethodBase.GetCurrentMethod().ToString(), e, 0);
            }

            // First check 30 seconds after construction, then once a day.
            this.updateCheckTimer = new Timer((x) =>
            {
                OnCheckForUpdate();
            });
            this.updateCheckTimer.Change(new TimeSpan(0, 0, 30), new TimeSpan(1, 0, 0, 0));
        }

        private void OnCheckForUpdate()
        {
            try
            {
                string productVer;
                IsUpdateAvailable = UpdateMgr.Instance.IsUpdateAvailable(SoftwareID, ProductVersion, out productVer);
            }
            catch (Exception e)
            {
                WDLog.Logger.LogError(e.Message, this.GetType().Name + ": " + MethodBase.GetCurrentMethod().ToString(), e, 0);
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            this.updateCheckTimer.Dispose();
        }
        #endregion
    }
}
