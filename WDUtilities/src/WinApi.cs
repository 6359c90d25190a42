using System;
using System.IO;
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

        #region public methods
        /// <summary>
        /// Gives a local path with its drive root swapped for the volume GUID path, so "C:\Sync\"
        /// becomes "\\?\Volume{...}\Sync\" and no longer depends on the drive letter; the path
        /// itself when the lookup fails.
        /// </summary>
        /// <param name="path">The local path</param>
        /// <returns>The path on its volume</returns>
        public static string GetVolumeName(string path)
        {
            string root = Path.GetPathRoot(path);
            StringBuilder volumeId = new StringBuilder(261);
            if (!String.IsNullOrEmpty(root) && GetVolumeNameForVolumeMountPoint(root, volumeId, volumeId.Capacity))
            {
                path = volumeId.ToString() + path.Substring(root.Length);
            }
            return path;
        }
        #endregion
    }
}
