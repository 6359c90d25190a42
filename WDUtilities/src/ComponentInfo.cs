using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace WDUtilities
{
    /// <summary>
    /// The version information of the installed program files, listed on About pages
    /// </summary>
    public static class ComponentInfo
    {
        #region public methods
        /// <summary>
        /// The version information of an assembly's file and of the program files beside it.
        /// </summary>
        /// <param name="assembly">The assembly</param>
        /// <returns>The files' version information</returns>
        public static List<FileVersionInfo> GetComponentInfo(Assembly assembly)
        {
            return GetComponentInfo(Path.GetDirectoryName(assembly.Location), false);
        }

        /// <summary>
        /// The version information of the program files (.exe, .dll) in a folder, and with
        /// recursive in its subfolders; none for a folder that does not exist.
        /// </summary>
        /// <param name="folder">The folder</param>
        /// <param name="recursive">Whether its subfolders are listed too</param>
        /// <returns>The files' version information</returns>
        public static List<FileVersionInfo> GetComponentInfo(string folder, bool recursive)
        {
            List<FileVersionInfo> components = new List<FileVersionInfo>();
            if (String.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return components;
            }
            SearchOption option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            foreach (string file in Directory.GetFiles(folder, "*.*", option).Where(x => x.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || x.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)))
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(file);
                if (!String.IsNullOrEmpty(info.FileDescription))
                {
                    components.Add(info);
                }
            }
            return components;
        }

        /// <summary>
        /// The version information of the program files in the named folders under the common
        /// program files folder, e.g. "DALMEVIA Update".
        /// </summary>
        /// <param name="folders">The folders' names</param>
        /// <returns>The files' version information</returns>
        public static List<FileVersionInfo> GetCommonFilesInfo(List<string> folders)
        {
            string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            return folders.SelectMany(x => GetComponentInfo(Path.Combine(common, x), false)).ToList();
        }
        #endregion
    }
}
