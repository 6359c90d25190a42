using System;
using System.Text.RegularExpressions;

namespace WDUtilities
{
    /// <summary>
    /// String helpers shared by the parts
    /// </summary>
    public static class StringUtils
    {
        #region private vars
        /// <summary>
        /// The characters Windows refuses in a name (Path.GetInvalidFileNameChars gives fewer
        /// outside Windows).
        /// </summary>
        private static readonly char[] InvalidFileNameChars = "\"<>|:*?\\/".ToCharArray();
        #endregion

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

        /// <summary>
        /// Ends a path with its directory separator ('/' or '\\', as DirectorySeparatorChar gives),
        /// e.g. "C:\a" gives "C:\a\" and "/a/b" gives "/a/b/"; a path that ends with one stays.
        /// </summary>
        /// <param name="path">The path</param>
        /// <returns>The path with a trailing separator</returns>
        public static String AddDirectorySeparatorChar(String path)
        {
            if (String.IsNullOrEmpty(path) || path.EndsWith("/") || path.EndsWith("\\"))
                return path;
            return path + DirectorySeparatorChar(path);
        }

        /// <summary>
        /// True for an e-mail address of the form name@domain.tld.
        /// </summary>
        /// <param name="address">The address</param>
        /// <returns>Whether it is one</returns>
        public static bool IsValidEmailAddress(String address)
        {
            return !String.IsNullOrEmpty(address) && Regex.IsMatch(address, @"^[^@\s]+@[^@\s]+\.[^@\s.]+$");
        }

        /// <summary>
        /// True for a character that a file or folder name may hold.
        /// </summary>
        /// <param name="c">The character</param>
        /// <returns>Whether a name may hold it</returns>
        public static bool IsValidCharForFileName(char c)
        {
            return Array.IndexOf(InvalidFileNameChars, c) < 0;
        }
        #endregion  // public methods
    }
}
