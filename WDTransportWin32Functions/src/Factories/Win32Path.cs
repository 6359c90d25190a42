namespace WDTransportWin32.Factories
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using WDTransport.Functions;

    /// <summary>
    /// The path rules of the local file system: a transport path is the file system path itself.
    /// </summary>
    public class Win32Path : IPath
    {
        private static readonly char[] Separators = new[] { '\\', '/' };

        public string AbsoluteRootPath { get; set; }
        public string AbstractRootPath { get; set; }
        public string FriendlyRootPath { get; set; }

        /// <summary>
        /// Whether a file or a folder is at <paramref name="path"/>.
        /// </summary>
        public bool GetExists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        public IEnumerable<string> Tokenize(string path)
        {
            return path.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
        }

        public string GetPathRoot(string path)
        {
            return Path.GetPathRoot(path);
        }

        /// <summary>
        /// A local session is opened on the root of the volume.
        /// </summary>
        public string GetAbstractPathRoot(string path)
        {
            return Path.GetPathRoot(path);
        }

        /// <summary>
        /// Joins with the file system's own separator, which the separator the callers name
        /// ('\\') stands for; a rooted <paramref name="path2"/> is returned as is.
        /// </summary>
        public string Combine(string path1, string path2, char separator)
        {
            if (string.IsNullOrEmpty(path1) || IsRooted(path2))
            {
                return path2;
            }
            if (string.IsNullOrEmpty(path2))
            {
                return path1;
            }
            return path1.TrimEnd(Separators) + Path.DirectorySeparatorChar + path2;
        }

        public string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }

        public string GetFileExtension(string name)
        {
            return Path.GetExtension(name);
        }

        public bool IsRooted(string path)
        {
            return !string.IsNullOrEmpty(path) && Path.IsPathRooted(path);
        }

        public string GetAbsolutePath(string path)
        {
            return path;
        }

        public string GetFriendlyPath(string path)
        {
            return path;
        }
    }
}
