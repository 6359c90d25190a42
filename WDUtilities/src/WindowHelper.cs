using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace WDUtilities
{
    /// <summary>
    /// Opening pages in the user's browser, and the files that shortcuts point at
    /// </summary>
    public static class WindowHelper
    {
        #region public methods
        /// <summary>
        /// Opens a page, with an anchor such as "#Topic" when given, in the browser registered
        /// under HKCR\HTTP\shell\open\command (a local page opened through the shell would lose
        /// its anchor); without one, the shell opens the page.
        /// </summary>
        /// <param name="uri">The page's path or URL</param>
        /// <param name="anchor">The anchor, or null</param>
        public static void LaunchBrowser(string uri, string anchor)
        {
            string url = File.Exists(uri) ? new Uri(uri).AbsoluteUri : uri;
            url += anchor;
            string browser = GetDefaultBrowser();
            if (String.IsNullOrEmpty(browser))
            {
                Process.Start(url);
            }
            else
            {
                Process.Start(browser, "\"" + url + "\"");
            }
        }

        /// <summary>
        /// Opens a URL through the shell.
        /// </summary>
        /// <param name="url">The URL</param>
        public static void ShowURI(string url)
        {
            Process.Start(url);
        }

        /// <summary>
        /// Gives the file or folder a shortcut (.lnk) points at, through the shell's WScript.Shell
        /// object (Windows only); any other path as it is.
        /// </summary>
        /// <param name="path">The path, e.g. of a dropped file</param>
        /// <returns>The target's path</returns>
        public static string GetTargetPath(string path)
        {
            if (!String.Equals(Path.GetExtension(path), ".lnk", StringComparison.OrdinalIgnoreCase) || !File.Exists(path))
            {
                return path;
            }
            Type shellType = Type.GetTypeFromProgID("WScript.Shell", true);
            object shell = Activator.CreateInstance(shellType);
            object link = shellType.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { path });
            return (string)link.GetType().InvokeMember("TargetPath", BindingFlags.GetProperty, null, link, null);
        }
        #endregion

        #region private methods
        /// <summary>
        /// The browser's program: the text between the first pair of quotes of the command; empty
        /// when none is registered.
        /// </summary>
        private static string GetDefaultBrowser()
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command", false))
            {
                string command = (null == key) ? null : key.GetValue(null, null) as string;
                string[] parts = (null == command) ? new string[0] : command.Split('"');
                return (1 < parts.Length) ? parts[1] : String.Empty;
            }
        }
        #endregion
    }
}
