using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WDUtilities
{
    /// <summary>
    /// The kernel32 calls of the setup: named events (the app manager's exit event) and the volume
    /// GUID path of a mount point. Windows only.
    /// </summary>
    public static class WinApi
    {
        #region kernel32
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetEvent(IntPtr hEvent);

        /// <summary>
        /// Gives the volume GUID path ("\\?\Volume{...}\") of a mount point such as "C:\".
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool GetVolumeNameForVolumeMountPoint(string lpszVolumeMountPoint, [Out] StringBuilder lpszVolumeName, int cchBufferLength);
        #endregion
    }
}
