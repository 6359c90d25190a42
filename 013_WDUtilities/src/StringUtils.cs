using System;

namespace WDUtilities
{
    /// <summary>
    /// String helpers shared by the parts
    /// </summary>
    public static class StringUtils
    {
        #region public methods
        /// <summary>
        /// Returns the directory separator a path uses: '/' for a path that holds forward slashes
        /// only, else '\'.
        /// </summary>
        /// <param name="path">The path</param>
        /// <returns>The path's directory separator</returns>
        public static char DirectorySeparatorChar(String path)
        {
            if (!String.IsNullOrEmpty(path) && path.IndexOf('/') >= 0 && path.IndexOf('\\') < 0)
                return '/';
            return '\\';
        }

        /// <summary>
        /// Returns the last name of a path, file or folder, e.g. "b" for "C:\a\b\" or "/a/b".
        /// </summary>
        /// <param name="path">The path</param>
        /// <returns>The name, or an empty string for a null path</returns>
        public static String GetName(String path)
        {
            if (String.IsNullOrEmpty(path))
                return String.Empty;
            String trimmed = path.TrimEnd('\\', '/');
            return trimmed.Substring(trimmed.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
        }
        #endregion  // public methods
    }
}
