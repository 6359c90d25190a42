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
        #endregion  // public methods
    }
}
