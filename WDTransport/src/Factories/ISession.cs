namespace WDTransport.Factories
{
    using System;
    using WDTransport.Functions;

    /// <summary>
    /// A session of a transport, opened on a base path by <see cref="SessionFactory.GetSession"/>.
    /// </summary>
    public interface ISession : IDisposable
    {
        #region Properties

        /// <summary>The identifier of what the session is opened on (device or volume)</summary>
        string Identifier { get; }

        /// <summary>The name shown to the user</summary>
        string FriendlyName { get; }

        /// <summary>The path the session is opened on</summary>
        string BasePath { get; set; }

        /// <summary>The folder where the session keeps its data</summary>
        string DataPath { get; set; }

        /// <summary>The folder of the base path</summary>
        IFolder Folder { get; }

        /// <summary>The path rules of the transport</summary>
        IPath PathHelper { get; }

        /// <summary>The log the session writes to</summary>
        ILog Log { get; }

        /// <summary>The version of what the session is opened on</summary>
        Version VersionInfo { get; }

        /// <summary>The capacity of the storage</summary>
        IStorageInfo StorageInfo { get; }

        /// <summary>The session's blacklist, or null</summary>
        IBlacklist Blacklist { get; }

        /// <summary>The largest file size the session may transfer unthrottled</summary>
        ulong FileSizeLimit { get; }

        /// <summary>The data rate the session is limited to (0: none)</summary>
        ulong DataRateLimit { get; }

        #endregion

        #region Functions

        /// <summary>
        /// A folder of a snapshot of the base path.
        /// </summary>
        IFolder Snapshot(bool enlistWriters = false);

        #endregion
    }
}
