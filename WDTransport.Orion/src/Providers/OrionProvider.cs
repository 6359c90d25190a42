namespace WDTransport.Orion.Providers
{
    using System;
    using WDOrionAPI;
    using WDOrionAPI.Concrete;
    using WDOrionAPI.Serializable;
    using WDTransport.Extensions;

    /// <summary>
    /// The device calls of the Orion transport, on device paths ("/share/a"). Web errors come out
    /// as the transport's exceptions: 401 InvalidUserException, 404 NotFoundException, no answer
    /// ConnectionException, and so on.
    /// </summary>
    public class OrionProvider : IDisposable
    {
        private readonly Orion Connection;

        public OrionProvider(Orion connection)
        {
            Connection = connection;
        }

        #region Device

        public void Login()
        {
            Run(() => Connection.Login(null));
        }

        public string FriendlyName
        {
            // Each read of FriendlyName or FirmwareVersion makes its own GetSystemInformation
            // call.
            get { return Run(() => Connection.GetSystemInformation()).Name; }
        }

        /// <summary> The firmware version; 0.0 when the device gives none that parses. </summary>
        public Version FirmwareVersion
        {
            get
            {
                Version version;
                // A missing or unparsable version gives new Version(), which is 0.0.
                return SystemInformation.TryParseVersion(Run(() => Connection.GetSystemInformation()).FirmwareVersion, out version) ? version : new Version();
            }
        }

        public StorageUsage Storage
        {
            get { return Run(() => Connection.GetStorageUsage()); }
        }

        #endregion

        #region Items

        /// <summary> The folder or file at path, or null. </summary>
        public MetaDirectoryInfo Stat(string path, bool isFolder)
        {
            return Run(() => isFolder ? Connection.GetDirInfo(path) : Connection.GetFileInfo(path));
        }

        public DirListing List(string path)
        {
            return Run(() => Connection.GetDirListing(path, true, null));
        }

        public void CreateDirectory(string path)
        {
            Run(() => Connection.CreateDirectory(path));
        }

        public void Delete(string path)
        {
            Run(() => Connection.Delete(path));
        }

        public void Move(string path, string newPath, bool overwrite)
        {
            Run(() => Connection.Move(path, newPath, overwrite));
        }

        public void SetModified(string path, DateTime modifiedUtc)
        {
            Run(() => Connection.SetModified(path, modifiedUtc));
        }

        public int Read(string path, ulong offset, byte[] buffer, int count)
        {
            // The cast from ulong to long is unchecked, so an offset above long.MaxValue becomes
            // negative.
            return Run(() => Connection.GetRange(path, (long)offset, buffer, count));
        }

        public void Write(string path, ulong offset, byte[] buffer, int count)
        {
            Run(() => Connection.PutRange(path, (long)offset, buffer, count, 0));
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Every device call goes through here, so any exception from WDOrionAPI reaches the caller
        /// as the transport exception that ToTransportException makes.
        /// </summary>
        private static T Run<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (Exception ex)
            {
                throw ex.ToTransportException();
            }
        }

        private static void Run(Action call)
        {
            // Wraps the action in the Func form so both overloads share one catch.
            Run(() => { call(); return true; });
        }

        public void Dispose()
        {
            // The provider owns the connection it was given and disposes it.
            Connection.Dispose();
        }

        #endregion
    }
}
