namespace WDTransport.Orion
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using WDTransport.Functions;

    /// <summary>
    /// The paths of a device transport: "Scheme:ID\share\folder\file", '\' or '/' alike. The root
    /// "Scheme:ID\" names the device; the rest is the device path "/share/folder/file".
    /// </summary>
    public class OrionPath : IPath
    {
        public const string OrionScheme = "Orion:";
        private static readonly char[] Separators = new[] { '\\', '/' };

        public OrionPath() : this(OrionScheme)
        {
        }

        protected OrionPath(string scheme)
        {
            Scheme = scheme;
            AbsoluteRootPath = "/";
        }

        #region Properties

        /// <summary> The prefix of a rooted path, such as "Orion:". </summary>
        public string Scheme { get; private set; }

        public string AbsoluteRootPath { get; set; }
        public string AbstractRootPath { get; set; }
        public string FriendlyRootPath { get; set; }

        #endregion

        #region Statics

        /// <summary> The path with its scheme replaced; a path of another (or no) scheme is given back as it is. </summary>
        public static string ChangeScheme(string path, string fromScheme, string toScheme)
        {
            if (path != null && path.StartsWith(fromScheme, StringComparison.OrdinalIgnoreCase))
            {
                return toScheme + path.Substring(fromScheme.Length);
            }
            return path;
        }

        #endregion

        #region IPath

        /// <summary> The root (with its separator) when rooted, then each segment with the separator that follows it. </summary>
        public IEnumerable<string> Tokenize(string path)
        {
            var tokens = new List<string>();
            var rest = path ?? string.Empty;
            if (HasScheme(rest))
            {
                var root = GetPathRoot(rest);
                tokens.Add(root);
                rest = rest.Length > root.Length ? rest.Substring(root.Length) : string.Empty;
            }
            int start = 0;
            for (int i = 0; i < rest.Length; i++)
            {
                if (Separators.Contains(rest[i]))
                {
                    if (i > start)
                    {
                        tokens.Add(rest.Substring(start, i - start + 1));
                    }
                    start = i + 1;
                }
            }
            if (start < rest.Length)
            {
                tokens.Add(rest.Substring(start));
            }
            return tokens;
        }

        /// <summary> "Scheme:ID\" of a rooted path; null for any other. </summary>
        public string GetPathRoot(string path)
        {
            if (!HasScheme(path))
            {
                return null;
            }
            var end = path.IndexOfAny(Separators);
            return end < 0 ? path + '\\' : path.Substring(0, end + 1);
        }

        public string GetAbstractPathRoot(string path)
        {
            return GetPathRoot(path);
        }

        /// <summary> A path2 with a scheme is given back; one that begins with a separator is put under path1's root. </summary>
        public string Combine(string path1, string path2, char separator)
        {
            if (string.IsNullOrEmpty(path2))
            {
                return path1;
            }
            if (HasScheme(path2) || string.IsNullOrEmpty(path1))
            {
                return path2;
            }
            if (Separators.Contains(path2[0]))
            {
                path1 = GetPathRoot(path1) ?? path1;
            }
            path2 = path2.TrimStart(Separators);
            return Separators.Contains(path1[path1.Length - 1]) ? path1 + path2 : path1 + separator + path2;
        }

        public string GetFileName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            return path.Substring(path.LastIndexOfAny(Separators) + 1);
        }

        public string GetFileExtension(string name)
        {
            return Path.GetExtension(name);
        }

        /// <summary> A path with the scheme, or one beginning with a separator (under the device root). </summary>
        public bool IsRooted(string path)
        {
            return HasScheme(path) || (!string.IsNullOrEmpty(path) && Separators.Contains(path[0]));
        }

        /// <summary> The device path: "Scheme:ID\share\a\" gives "/share/a". </summary>
        public string GetAbsolutePath(string path)
        {
            var root = GetPathRoot(path);
            var rest = root == null ? path ?? string.Empty : path.Substring(Math.Min(root.Length, path.Length));
            return AbsoluteRootPath.TrimEnd('/') + "/" + rest.Replace('\\', '/').Trim('/');
        }

        /// <summary> The path under the device's name, when known: "MyNas/share/a". </summary>
        public string GetFriendlyPath(string path)
        {
            if (string.IsNullOrEmpty(FriendlyRootPath))
            {
                return path;
            }
            return FriendlyRootPath + GetAbsolutePath(path).TrimStart('/');
        }

        #endregion

        private bool HasScheme(string path)
        {
            return !string.IsNullOrEmpty(path) && path.Length > Scheme.Length && path.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase);
        }
    }
}
