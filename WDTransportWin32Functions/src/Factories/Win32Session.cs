namespace WDTransportWin32.Factories
{
    using System;
    using WDTransport.Factories;
    using WDTransport.Functions;
    using WDTransportWin32.Functions;

    /// <summary>
    /// A session on the local file system (or a network share, \\server\share), opened on a
    /// rooted base path. It needs no login.
    /// </summary>
    public class Win32Session : ISession
    {
        #region Private members

        private IFolder _folder;
        private string _basePath;

        #endregion

        public Win32Session(string path)
        {
            Log = new BaseLog();
            PathHelper = path.StartsWith(@"\\") ? new Win32UncPath() : new Win32Path();
            BasePath = path;
        }

        #region ISession

        /// <summary>The root of the base path's volume</summary>
        public string Identifier
        {
            get { return PathHelper.GetPathRoot(BasePath); }
        }

        public string FriendlyName
        {
            get { return Identifier; }
        }

        /// <summary>
        /// Setting the base path gives the session a new folder.
        /// </summary>
        public string BasePath
        {
            get
            {
                return _basePath;
            }
            set
            {
                _basePath = value;
                _folder = null;
            }
        }

        public string DataPath { get; set; }

        public IPath PathHelper { get; private set; }

        public ILog Log { get; private set; }

        /// <summary>
        /// The folder of the base path; a base path that is not rooted throws
        /// <see cref="System.IO.FileNotFoundException"/>.
        /// </summary>
        public IFolder Folder
        {
            get
            {
                if (_folder == null)
                {
                    _folder = new Win32Folder(BasePath, this);
                }
                return _folder;
            }
        }

        public Version VersionInfo
        {
            get { return Environment.OSVersion.Version; }
        }

        public IStorageInfo StorageInfo
        {
            get { return new Win32StorageInfo(BasePath); }
        }

        /// <summary>
        /// The session has no blacklist of its own; the <see cref="BlacklistFactory"/> decides.
        /// </summary>
        public IBlacklist Blacklist
        {
            get { return null; }
        }

        /// <summary>A local session is not throttled</summary>
        public ulong FileSizeLimit
        {
            get { return 0; }
        }

        public ulong DataRateLimit
        {
            get { return 0; }
        }

        public IFolder Snapshot(bool enlistWriters = false)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
        }

        #endregion
    }
}
