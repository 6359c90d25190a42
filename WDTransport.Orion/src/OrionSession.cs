namespace WDTransport.Orion
{
    using System;
    using System.Security;
    using System.Threading;
    using WDOrionAPI;
    using WDTransport.Diagnostics;
    using WDTransport.Extensions;
    using WDTransport.Factories;
    using WDTransport.Functions;
    using WDTransport.Helpers;
    using WDTransport.Orion.Providers;

    /// <summary>
    /// A session on one device through WDOrionAPI, opened on "Orion:ID\...". Its owner sets Url
    /// and hands the credentials through Authorize before Login.
    /// </summary>
    public class OrionSession : ISessionMyCloud, IDisposable
    {
        /// <summary> Milliseconds a device call may take. </summary>
        private const int WaitTimeout = 300000;

        /// <summary>
        /// One lock guards the address, the credentials and the provider together, so a provider is
        /// never built from half-updated values.
        /// </summary>
        private readonly object SyncRoot = new object();
        private string _deviceUser;
        private SecureString _deviceUserAuthCode;
        private Uri _url;
        private OrionProvider _provider;
        private IFolder _folder;
        private string _friendlyName;

        public OrionSession(string path)
        {
            var pathHelper = new OrionPath();
            var root = pathHelper.GetPathRoot(path);
            pathHelper.AbstractRootPath = root;
            PathHelper = pathHelper;
            // The identifier is the path root with its trailing slashes cut.
            Identifier = root.TrimEnd('\\', '/');
            BasePath = path;
            Log = new BaseLog();
        }

        #region ISession

        public string Identifier { get; private set; }

        /// <summary> The device's name once logged in, else the identifier. </summary>
        public string FriendlyName
        {
            get { return _friendlyName ?? Identifier; }
        }

        public string BasePath { get; set; }
        public string DataPath { get; set; }
        public IPath PathHelper { get; private set; }
        public ILog Log { get; private set; }

        public IFolder Folder
        {
            get
            {
                if (_folder == null)
                {
                    // Made once from BasePath at first use. Changing BasePath later has no effect
                    // until Dispose clears it.
                    _folder = new OrionFolder(this, BasePath);
                }
                return _folder;
            }
        }

        public Version VersionInfo
        {
            get { return Provider.FirmwareVersion; }
        }

        public IStorageInfo StorageInfo
        {
            get
            {
                var storage = Provider.Storage;
                // Every read asks the device anew.
                return new OrionStorageInfo(storage.Size, storage.Usage);
            }
        }

        /// <summary> None of its own: the items fall back to the program's blacklist. </summary>
        public IBlacklist Blacklist
        {
            get { return null; }
        }

        /// <summary> No throttling: a data rate of 0 means no limit. </summary>
        public ulong FileSizeLimit
        {
            get { return 0; }
        }

        public ulong DataRateLimit
        {
            get { return 0; }
        }

        /// <summary> The device keeps no snapshots. </summary>
        public IFolder Snapshot(bool enlistWriters = false)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region ISessionMyCloud

        /// <summary> Setting another address drops the connection; the next call makes a new one. </summary>
        public Uri Url
        {
            get { return _url; }
            set
            {
                lock (SyncRoot)
                {
                    // Uri compares by value, so setting an equal address keeps the current
                    // connection.
                    if (_url != value)
                    {
                        _url = value;
                        DropProvider();
                    }
                }
            }
        }

        public bool useLanSecure
        {
            get { return TransportProperties.UseLanSecure; }
            set { TransportProperties.UseLanSecure = value; }
        }

        /// <summary> Always direct: this transport is handed the address to use. </summary>
        public uint ConnectionType
        {
            get { return 0; }
        }

        public CancellationToken CancelConnection { get; set; }

        #endregion

        #region ISessionAuthentication

        public void Login()
        {
            // A refused login throws here. The device name is read only after a good login; a
            // failure there is just logged, and FriendlyName stays on the identifier.
            Provider.Login();
            try
            {
                _friendlyName = Provider.FriendlyName;
            }
            catch (Exception ex)
            {
                TransportLog.Write(Log, "OrionSession.Login - no device name", ex);
            }
        }

        public void Authorize(RequestCredentials<ISession, Action<string>, Action<SecureString>> requestCredentials)
        {
            string deviceUser = null;
            SecureString deviceUserAuthCode = null;
            // The callbacks fill locals only. On a refusal the stored credentials stay as they
            // were; on success both are replaced, even with null.
            if (!requestCredentials(this, user => deviceUser = user, authCode => deviceUserAuthCode = authCode))
            {
                throw new UnauthorizedAccessException();
            }
            lock (SyncRoot)
            {
                _deviceUser = deviceUser;
                _deviceUserAuthCode = deviceUserAuthCode;
                // The next use of Provider connects with the new credentials.
                DropProvider();
            }
        }

        #endregion

        /// <summary> The device connection for the current address and credentials. </summary>
        public OrionProvider Provider
        {
            get
            {
                lock (SyncRoot)
                {
                    if (_provider == null)
                    {
                        if (_url == null)
                        {
                            // Without an address there is nothing to connect to, so this fails
                            // before any device call.
                            throw new ConnectionException();
                        }
                        // The auth code becomes a plain string only here, when connecting. The
                        // timeout of 300000 ms is 5 minutes.
                        var connection = Orion.CreateInstanceById(string.Empty, _url, _deviceUser, _deviceUserAuthCode == null ? null : _deviceUserAuthCode.ConvertToUnsecureString(), WaitTimeout);
                        connection.ActionLogString = (message, location, force) => TransportLog.Write(Log, message);
                        connection.ActionLogError = (message, location, force) => Log.LogError.Invoke(message);
                        _provider = new OrionProvider(connection);
                    }
                    return _provider;
                }
            }
        }

        private void DropProvider()
        {
            if (_provider != null)
            {
                _provider.Dispose();
                _provider = null;
            }
        }

        #region IDisposable

        public void Dispose()
        {
            lock (SyncRoot)
            {
                DropProvider();
                // The address and credentials are kept, so using Provider after Dispose connects
                // again.
                _folder = null;
            }
        }

        #endregion
    }
}
