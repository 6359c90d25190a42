namespace WDTransport.Functions
{
    using System;
    using WDTransport.Factories;

    /// <summary>
    /// A file or folder of a transport.
    /// </summary>
    public interface IItem : IDisposable
    {
        #region Properties

        /// <summary>The name of the item (the last segment of its path)</summary>
        string Name { get; }

        /// <summary>The path as the file system of the transport names it</summary>
        string FullName { get; }

        /// <summary>The path of the item in the transport's own form</summary>
        string TransportPath { get; }

        /// <summary>The name of the item in the transport's own form (folders end with a separator)</summary>
        string TransportName { get; }

        /// <summary>The path as it is shown to the user</summary>
        string FriendlyPath { get; }

        /// <summary>The root folder of the item's volume or share</summary>
        IFolder Root { get; }

        /// <summary>The folder that holds the item</summary>
        IFolder Parent { get; }

        /// <summary>The session the item belongs to</summary>
        ISession Session { get; }

        /// <summary>The path helper of the session</summary>
        IPath PathHelper { get; }

        /// <summary>Whether the item exists</summary>
        bool Exists { get; set; }

        /// <summary>Whether the item must not be synced</summary>
        bool IsBlacklisted { get; }

        /// <summary>The security descriptor of the item</summary>
        byte[] AccessControl { get; set; }

        /// <summary>The size in bytes</summary>
        ulong Size { get; set; }

        /// <summary>The attributes</summary>
        ItemAttributes Attributes { get; set; }

        /// <summary>The creation time in UTC</summary>
        DateTime CreationTimeUTC { get; set; }

        /// <summary>The last access time in UTC</summary>
        DateTime LastAccessTimeUTC { get; set; }

        /// <summary>The last write time in UTC</summary>
        DateTime LastWriteTimeUTC { get; set; }

        #endregion

        #region Functions

        /// <summary>
        /// Delete the item.
        /// </summary>
        void Delete();

        /// <summary>
        /// Move the item to the specified <paramref name="path"/>.
        /// </summary>
        /// <param name="path">The path to move to</param>
        /// <param name="overwrite">Specify true to overwrite an existing item</param>
        /// <param name="modifiedTimeUTC">The optional last modified time in UTC</param>
        void Move(string path, bool overwrite, DateTime? modifiedTimeUTC = null);

        #endregion
    }
}
