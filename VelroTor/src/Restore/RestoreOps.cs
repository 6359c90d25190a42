namespace VelroTor.Restore
{
    using System;
    using System.Linq;
    using System.Threading;

    using WDTransport.Factories;
    using WDTransport.Functions;

    /// <summary>
    /// Copies a saved version (a file or a folder of .WDSyncHistory on the device) to a local
    /// path through the transports, reporting progress per file.
    /// </summary>
    public class RestoreOps : IRestoreOps
    {
        #region CC's
        /// <summary>
        /// Each restore owns one cancellation source. Its token is checked before every file and
        /// passed to each file copy.
        /// </summary>
        public RestoreOps(Guid guid)
        {
            Guid = guid;
            CancellationTokenSource = new CancellationTokenSource();
        }
        #endregion

        #region Properties
        public Guid Guid { get; private set; }
        public CancellationTokenSource CancellationTokenSource { get; private set; }
        public FileCopyProgressDelegate<String, String, Int16, Guid> FileCopyProgress { get; set; }
        #endregion

        #region Functions
        public void RestoreFile(String configPath, String source, String destination)
        {
            // Separate sessions let source and destination use different transports; both are
            // disposed when the copy ends or fails.
            using (ISession from = CreateSession(source, configPath))
            using (ISession to = CreateSession(destination, configPath))
            {
                Copy(from.Folder.File(source), to.Folder.File(destination));
            }
        }

        /// <summary>
        /// Restores a folder with everything in it.
        /// </summary>
        public void RestoreFolder(String configPath, String source, String destination)
        {
            using (ISession from = CreateSession(source, configPath))
            using (ISession to = CreateSession(destination, configPath))
            {
                Copy(from.Folder.Folder(source), to.Folder.Folder(destination));
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Opens a session on the root of a path and logs in when the transport needs it.
        /// </summary>
        private static ISession CreateSession(String path, String configPath)
        {
            String root;
            // This session exists only to work out the path's root; the session returned is opened
            // on that root.
            using (ISession temp = SessionFactory.GetSession(path, configPath))
            {
                root = temp.PathHelper.GetAbstractPathRoot(path);
            }
            ISession session = SessionFactory.GetSession(root, configPath);
            try
            {
                if (session.Folder == null)
                {
                    session.BasePath = path;
                }
                session.DataPath = configPath;
                ISessionAuthentication authentication = session as ISessionAuthentication;
                if (authentication != null)
                {
                    authentication.Login();
                }
            }
            catch
            {
                // Disposed on any setup or login failure so no half-built session leaks; the
                // rethrow keeps the original exception.
                session.Dispose();
                throw;
            }
            return session;
        }

        private void Copy(IFolder source, IFolder destination)
        {
            // Created first, so an empty source folder is still restored.
            if (!destination.Exists)
            {
                destination.Create();
            }
            // Files go before subfolders, recursing depth-first; each listing is taken in full
            // before copying starts.
            foreach (IFile file in source.Items(FilterBy.File, "*").OfType<IFile>().ToArray())
            {
                Copy(file, destination.File(file.Name));
            }
            foreach (IFolder folder in source.Items(FilterBy.Folder, "*").OfType<IFolder>().ToArray())
            {
                Copy(folder, destination.Folder(folder.Name));
            }
        }

        private void Copy(IFile source, IFile destination)
        {
            CancellationTokenSource.Token.ThrowIfCancellationRequested();
            destination.Copy(source, CancellationTokenSource.Token, true, (item, copied, total) =>
            {
                if (FileCopyProgress != null)
                {
                    // A zero-length file reports 100, and the value is capped at 100; e.g. 512 of
                    // 2048 bytes gives 25.
                    Int16 percent = (Int16)(total == 0 ? 100 : Math.Min(100, copied * 100 / total));
                    FileCopyProgress(destination.FullName, destination.Name, percent, Guid);
                }
            });
        }
        #endregion
    }
}
