namespace WDTransport.Functions
{
    using System.Collections.Generic;

    /// <summary>
    /// The path rules of a transport.
    /// </summary>
    public interface IPath
    {
        /// <summary>The root of the absolute (file system) form of the paths</summary>
        string AbsoluteRootPath { get; set; }

        /// <summary>The root of the transport's own form of the paths</summary>
        string AbstractRootPath { get; set; }

        /// <summary>The root of the paths as shown to the user</summary>
        string FriendlyRootPath { get; set; }

        /// <summary>The segments of a path</summary>
        IEnumerable<string> Tokenize(string path);

        /// <summary>The root of a path</summary>
        string GetPathRoot(string path);

        /// <summary>The transport root of a path, on which a session is opened</summary>
        string GetAbstractPathRoot(string path);

        /// <summary>Join <paramref name="path2"/> to <paramref name="path1"/>; a rooted <paramref name="path2"/> is returned as is</summary>
        string Combine(string path1, string path2, char separator);

        /// <summary>The last segment of a path</summary>
        string GetFileName(string path);

        /// <summary>The extension of a file name, with its dot</summary>
        string GetFileExtension(string name);

        /// <summary>Whether a path is rooted</summary>
        bool IsRooted(string path);

        /// <summary>The absolute (file system) form of a transport path</summary>
        string GetAbsolutePath(string path);

        /// <summary>The form of a transport path shown to the user</summary>
        string GetFriendlyPath(string path);
    }
}
