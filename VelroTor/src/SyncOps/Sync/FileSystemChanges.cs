using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

using WDManifest;
using WDTransport.Extensions;
using WDTransport.Factories;
using WDTransport.Functions;
using WDUtilities;

namespace VelroTor.SyncOps.Sync
{
    /// <summary>
    /// Finds the changes of one side of a sync. Each listing of a pair's folder is compared with the
    /// journal of the last one; new, changed, renamed and deleted items become to-do items with
    /// this side's operations. A side whose folders have no cursor is watched on disk and scanned
    /// when something changes; the other side is scanned when PropagateChanges is called.
    /// </summary>
    public class FileSystemChanges : IFileSystemChanges
    {
        #region Constants

        /// <summary>
        /// Holds the replaced and deleted versions on the share; it is never synced itself.
        /// </summary>
        public const string HistoryFolderName = ".WDSyncHistory";

        /// <summary>
        /// A watched folder is scanned this long after its last change.
        /// </summary>
        private const int ScanDelay = 1000;

        #endregion

        #region Private Members

        private readonly HostTypes HostType;
        private readonly Dictionary<long, Watch> Watches = new Dictionary<long, Watch>();
        private bool Monitoring;
        private bool Disposed;

        /// <summary>
        /// One watched pair: its folders on this side (From) and on the other side (To).
        /// </summary>
        private class Watch
        {
            public long PairID;
            public IFolder From;
            public IFolder To;
            public FileSystemWatcher Watcher;
            public Timer Timer;
        }

        #endregion

        #region Constructors

        public FileSystemChanges(HostTypes hostType)
        {
            HostType = hostType;
            UUID = Guid.NewGuid().ToString();
        }

        #endregion

        #region Properties

        public IPropagate Propagate { protected get; set; }
        public IJournalCache JournalCache { protected get; set; }
        public INotifyEvents NotifyEvents { protected get; set; }
        public ISyncLog SyncLog { protected get; set; }
        public String UUID { get; private set; }
        public String ID { get; set; }
        public ISession Session { get; set; }
        public ToDoOps CopyOp { protected get; set; }
        public ToDoOps DeleteOp { protected get; set; }
        public ToDoOps RenameOp { protected get; set; }
        public CancellationTokenSource TokenSource { protected get; set; }

        #endregion

        #region Monitoring

        /// <summary>
        /// Called for a side without cursors: from now on each pair's folder is watched on disk.
        /// </summary>
        public void StartMonitoring(ISession session)
        {
            Session = session;
            lock (Watches)
            {
                Monitoring = true;
                foreach (Watch watch in Watches.Values)
                {
                    StartWatcher(watch);
                }
            }
        }

        public void BeginMonitoring(long pairID, IFolder from, IFolder to)
        {
            lock (Watches)
            {
                Watch watch;
                if (!Watches.TryGetValue(pairID, out watch))
                {
                    watch = new Watch() { PairID = pairID };
                    Watches.Add(pairID, watch);
                }
                watch.From = from;
                watch.To = to;
                if (Monitoring && watch.Watcher == null)
                {
                    StartWatcher(watch);
                }
            }
        }

        public void EndMonitoring(Int64 pairID)
        {
            Watch watch;
            lock (Watches)
            {
                if (!Watches.TryGetValue(pairID, out watch))
                {
                    return;
                }
                Watches.Remove(pairID);
            }
            StopWatcher(watch);
        }

        public bool IsWatching(Tuple<String, String> pair)
        {
            lock (Watches)
            {
                return Watches.Values.Any(x => (IsPath(x.From, pair.Item1) && IsPath(x.To, pair.Item2)) || (IsPath(x.From, pair.Item2) && IsPath(x.To, pair.Item1)));
            }
        }

        /// <summary>
        /// The full name of the watched pair folder that holds the path, or empty.
        /// </summary>
        public String WatchFolder(String path)
        {
            string normalized = Normalize(path);
            lock (Watches)
            {
                Watch watch = Watches.Values.FirstOrDefault(x => normalized.StartsWith(Normalize(x.From.TransportPath), StringComparison.InvariantCultureIgnoreCase) ||
                    normalized.StartsWith(Normalize(x.From.FullName), StringComparison.InvariantCultureIgnoreCase));
                return watch == null ? string.Empty : watch.From.FullName;
            }
        }

        public bool ShareMissing(String path)
        {
            try
            {
                IFolder folder = Session.Folder.Folder(path);
                IFolder share = folder.Root ?? folder;
                return !share.Exists;
            }
            catch (ShareDeletedException)
            {
                return true;
            }
            catch (Exception ex)
            {
                SyncLog.LogDebug(path, ex, MethodBase.GetCurrentMethod());
            }
            return false;
        }

        public bool RootFolderMissing(String path)
        {
            try
            {
                return !Session.Folder.Folder(path).Exists;
            }
            catch (Exception ex)
            {
                SyncLog.LogDebug(path, ex, MethodBase.GetCurrentMethod());
            }
            return false;
        }

        #endregion

        #region Propagate Changes

        /// <summary>
        /// The first scan of a pair. With compareTo, a file that the other side holds with the same
        /// size and time is recorded as done instead of being queued.
        /// </summary>
        public void PropagateChanges(Int64 pairID, IFolder from, IFolder to, Boolean compareTo, String cursor, String filesHash, String foldersHash, CancellationToken token)
        {
            Watch watch;
            lock (Watches)
            {
                if (!Watches.TryGetValue(pairID, out watch))
                {
                    watch = new Watch() { PairID = pairID, From = from, To = to };
                }
            }
            NotifyEvents.RaiseScanningEvent(ID, Session == null ? string.Empty : Session.FriendlyName, from.FriendlyPath);
            lock (watch)
            {
                Scan(watch, compareTo, token);
            }
        }

        /// <summary>
        /// Scans every watched pair; a pair that fails goes to handleException and the others go on.
        /// </summary>
        public void PropagateChanges(CancellationToken token, Action<Exception, Int64> handleException)
        {
            Watch[] watches;
            lock (Watches)
            {
                watches = Watches.Values.ToArray();
            }
            foreach (Watch watch in watches)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }
                try
                {
                    lock (watch)
                    {
                        Scan(watch, false, token);
                    }
                }
                catch (Exception ex)
                {
                    handleException(ex, watch.PairID);
                }
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Watch[] watches;
            lock (Watches)
            {
                Disposed = true;
                watches = Watches.Values.ToArray();
                Watches.Clear();
            }
            foreach (Watch watch in watches)
            {
                StopWatcher(watch);
            }
        }

        #endregion

        #region Private Methods

        private void StartWatcher(Watch watch)
        {
            try
            {
                if (!Directory.Exists(watch.From.FullName))
                {
                    return;
                }
                watch.Timer = new Timer(OnScanTimer, watch, Timeout.Infinite, Timeout.Infinite);
                watch.Watcher = new FileSystemWatcher(watch.From.FullName)
                {
                    IncludeSubdirectories = true,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.Size
                };
                FileSystemEventHandler changed = (sender, e) => OnFileSystemEvent(watch, e.Name);
                watch.Watcher.Changed += changed;
                watch.Watcher.Created += changed;
                watch.Watcher.Deleted += changed;
                watch.Watcher.Renamed += (sender, e) => OnFileSystemEvent(watch, e.Name);
                watch.Watcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                SyncLog.LogException(watch.From.FullName, ex, MethodBase.GetCurrentMethod());
            }
        }

        private void StopWatcher(Watch watch)
        {
            try
            {
                if (watch.Watcher != null)
                {
                    watch.Watcher.EnableRaisingEvents = false;
                    watch.Watcher.Dispose();
                    watch.Watcher = null;
                }
                if (watch.Timer != null)
                {
                    watch.Timer.Dispose();
                    watch.Timer = null;
                }
            }
            catch (Exception ex)
            {
                SyncLog.LogException(string.Empty, ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Events come in bursts, so each one only pushes the scan back by ScanDelay.
        /// </summary>
        private void OnFileSystemEvent(Watch watch, string name)
        {
            if (name != null && name.StartsWith(HistoryFolderName, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            Timer timer = watch.Timer;
            if (timer != null)
            {
                try
                {
                    timer.Change(ScanDelay, Timeout.Infinite);
                }
                catch (ObjectDisposedException) { }
            }
        }

        private void OnScanTimer(object state)
        {
            Watch watch = state as Watch;
            try
            {
                CancellationToken token = TokenSource.Token;
                if (Disposed || token.IsCancellationRequested)
                {
                    return;
                }
                lock (watch)
                {
                    Scan(watch, false, token);
                }
            }
            catch (Exception ex)
            {
                SyncLog.LogException(watch.From.FullName, ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// A missing pair folder is not taken as the deletion of everything in it: one item for the
        /// pair folder itself (DirectoryID -2) lets the transfer set the pair up again.
        /// </summary>
        private void Scan(Watch watch, bool compare, CancellationToken token)
        {
            if (!watch.From.Exists)
            {
                IToDoItem root = new ToDoItem(watch.From.Name, DeleteOp, true) { PairID = watch.PairID, DirectoryID = -2, HostType = HostType };
                IToDoItem rootRef;
                Propagate.Manifest.GetToDo(watch.PairID, -2, root.Name, out rootRef);
                Propagate.ItemDelete(root, rootRef);
                return;
            }
            List<string> journalTokens = JournalTokens(watch.PairID, CopyOp, string.Empty);
            ScanFolder(watch, watch.From, journalTokens, journalTokens, new List<string>(), compare, token);
        }

        /// <summary>
        /// The journal of a folder of one side: a first token for the pair and the side (its copy
        /// operation), then the folder's path in the pair, "docs/sub/".
        /// </summary>
        public static List<string> JournalTokens(long pairID, ToDoOps copyOp, string directory)
        {
            List<string> tokens = new List<string>() { string.Format("{0}-{1}{2}", pairID, (int)copyOp, Path.DirectorySeparatorChar) };
            tokens.AddRange(directory.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).Select(x => x + Path.DirectorySeparatorChar));
            return tokens;
        }

        /// <summary>
        /// Compares one folder with the journal read under readTokens, queues what changed and
        /// writes the journal under writeTokens. They differ for a renamed folder, whose contents
        /// are compared with the journal of its old name.
        /// </summary>
        private void ScanFolder(Watch watch, IFolder folder, List<string> readTokens, List<string> writeTokens, List<string> tokens, bool compare, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            List<IItem> current = List(folder);
            IEnumerable<IItem> added, deleted, changed;
            JournalCache.GetChanges(watch.PairID, folder, readTokens, current, out added, out deleted, out changed);
            List<IItem> addedItems = added.ToList();
            long directoryID = tokens.Count == 0 ? -1 : Propagate.GetDirectoryID(tokens);
            string relative = string.Concat(tokens);
            bool moved = !readTokens.SequenceEqual(writeTokens);

            foreach (IItem item in deleted)
            {
                IItem renamed = FindRename(watch, folder, item, addedItems, readTokens, directoryID);
                if (renamed != null)
                {
                    addedItems.Remove(renamed);
                    if (renamed is IFolder)
                    {
                        ScanFolder(watch, (IFolder)renamed, Child(readTokens, item.Name), Child(writeTokens, renamed.Name), Child(tokens, renamed.Name), compare, token);
                    }
                    // The other side is renamed while it holds the old name; without it the item
                    // is copied, unless the other side holds the new name already.
                    if (!IsCounterpartMissing(watch, relative, item.Name, renamed is IFolder))
                    {
                        IToDoItem rename = Create(watch, renamed, directoryID, RenameOp);
                        rename.OldName = item.Name;
                        Queue(watch, rename);
                    }
                    else if (IsCounterpartMissing(watch, relative, renamed.Name, renamed is IFolder))
                    {
                        Queue(watch, Create(watch, renamed, directoryID, CopyOp));
                    }
                }
                else if (!IsCounterpartMissing(watch, relative, item.Name, item is IFolder))
                {
                    IToDoItem delete = new ToDoItem(item.Name, DeleteOp, item is IFolder) { PairID = watch.PairID, DirectoryID = directoryID, HostType = HostType };
                    Queue(watch, delete);
                }
                if (!moved)
                {
                    Propagate.Manifest.DeleteJournalItem(watch.PairID, item.Name, Propagate.Manifest.GetJournalDirectoryID(readTokens));
                }
            }

            foreach (IItem item in addedItems.Concat(changed))
            {
                if (item is IFolder)
                {
                    bool isNew = addedItems.Contains(item);
                    if (isNew)
                    {
                        ScanFolder(watch, (IFolder)item, Child(readTokens, item.Name), Child(writeTokens, item.Name), Child(tokens, item.Name), compare, token);
                        if (IsCounterpartMissing(watch, relative, item.Name, true))
                        {
                            Queue(watch, Create(watch, item, directoryID, CopyOp));
                        }
                    }
                }
                else if (!IsDone(watch.PairID, directoryID, item))
                {
                    if (compare && IsSame(watch, relative, item))
                    {
                        Propagate.Manifest.SetDone(watch.PairID, directoryID, item.Name, item.Size, new PosixDateTime(item.LastWriteTimeUTC));
                    }
                    else
                    {
                        Queue(watch, Create(watch, item, directoryID, CopyOp));
                    }
                }
            }

            long journalDirectoryID = Propagate.Manifest.GetJournalDirectoryID(writeTokens);
            foreach (IItem item in moved ? current : addedItems.Concat(changed))
            {
                Propagate.Manifest.SetJournalItem(watch.PairID, item.Name, (long)item.Size, new PosixDateTime(item.LastWriteTimeUTC), item is IFolder, journalDirectoryID);
            }

            // Folders that are neither new nor renamed are compared level by level.
            foreach (IFolder child in current.OfType<IFolder>().Where(x => !added.Contains(x)))
            {
                ScanFolder(watch, child, Child(readTokens, child.Name), Child(writeTokens, child.Name), Child(tokens, child.Name), compare, token);
            }
        }

        /// <summary>
        /// A deleted file was renamed when a new file of the same folder has the size and time it
        /// was last synced with; a deleted folder when a new folder holds the same names.
        /// </summary>
        private IItem FindRename(Watch watch, IFolder folder, IItem deleted, List<IItem> added, List<string> readTokens, long directoryID)
        {
            if (deleted is IFolder)
            {
                foreach (IFolder candidate in added.OfType<IFolder>())
                {
                    List<IItem> items = List(candidate);
                    IEnumerable<IItem> newItems, oldItems, changedItems;
                    JournalCache.GetChanges(watch.PairID, candidate, Child(readTokens, deleted.Name), items, out newItems, out oldItems, out changedItems);
                    if (!newItems.Any() && !oldItems.Any())
                    {
                        return candidate;
                    }
                }
                return null;
            }
            ulong size = 0;
            uint modified = 0;
            if (!Propagate.Manifest.GetDone(watch.PairID, directoryID, deleted.Name, ref size, ref modified))
            {
                return null;
            }
            return added.OfType<IFile>().FirstOrDefault(x => x.Size == size && (uint)new PosixDateTime(x.LastWriteTimeUTC) == modified);
        }

        /// <summary>
        /// True when the file is what was last synced under its name: the change came from the
        /// other side.
        /// </summary>
        private bool IsDone(long pairID, long directoryID, IItem item)
        {
            ulong size = 0;
            uint modified = 0;
            return Propagate.Manifest.GetDone(pairID, directoryID, item.Name, ref size, ref modified) &&
                size == item.Size && modified == (uint)new PosixDateTime(item.LastWriteTimeUTC);
        }

        private bool IsSame(Watch watch, string relative, IItem item)
        {
            IItem other = Counterpart(watch, relative, item.Name, false);
            return other.Exists && other.Size == item.Size && new PosixDateTime(other.LastWriteTimeUTC) == new PosixDateTime(item.LastWriteTimeUTC);
        }

        private bool IsCounterpartMissing(Watch watch, string relative, string name, bool isDirectory)
        {
            return !Counterpart(watch, relative, name, isDirectory).Exists;
        }

        /// <summary>
        /// The item of the same relative path in the other side's pair folder.
        /// </summary>
        private IItem Counterpart(Watch watch, string relative, string name, bool isDirectory)
        {
            string path = watch.To.PathHelper.Combine(watch.To.TransportPath, relative + name, '\\');
            return isDirectory ? (IItem)watch.To.Session.Folder.Folder(path) : watch.To.Session.Folder.File(path);
        }

        private IToDoItem Create(Watch watch, IItem item, long directoryID, ToDoOps op)
        {
            return new ToDoItem()
            {
                PairID = watch.PairID,
                DirectoryID = directoryID,
                Name = item.Name,
                IsDirectory = item is IFolder,
                Size = item is IFolder ? 0 : item.Size,
                LastWriteTime = new PosixDateTime(item.LastWriteTimeUTC),
                Op = op,
                HostType = HostType
            };
        }

        /// <summary>
        /// The item already queued under the same name is handed on, so Propagate merges the two.
        /// </summary>
        private void Queue(Watch watch, IToDoItem item)
        {
            IToDoItem itemRef;
            Propagate.Manifest.GetToDo(item.PairID, item.DirectoryID, item.Name, out itemRef);
            if (item.Op == DeleteOp)
            {
                Propagate.ItemDelete(item, itemRef);
            }
            else if (itemRef == null)
            {
                Propagate.ItemNew(item, itemRef);
            }
            else
            {
                Propagate.ItemChange(item, itemRef);
            }
        }

        /// <summary>
        /// The folder's items, without the history folder and the temporary files of copies.
        /// </summary>
        private static List<IItem> List(IFolder folder)
        {
            using (IItems<IItem> items = folder.Items(FilterBy.FilesAndFolders, "*"))
            {
                return items.Where(x => x != null && !string.Equals(x.Name, HistoryFolderName, StringComparison.InvariantCultureIgnoreCase) && !x.Name.StartsWith(TransferAgent.TempPrefix)).ToList();
            }
        }

        private static List<string> Child(List<string> tokens, string name)
        {
            return new List<string>(tokens) { name + Path.DirectorySeparatorChar };
        }

        private bool IsPath(IFolder folder, string path)
        {
            try
            {
                string normalized = Normalize(path);
                return Normalize(folder.TransportPath) == normalized || Normalize(folder.FullName) == normalized ||
                    Normalize(folder.Session.Folder.Folder(path).TransportPath) == Normalize(folder.TransportPath);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string Normalize(string path)
        {
            return (path ?? string.Empty).Replace('\\', '/').TrimEnd('/').ToLowerInvariant();
        }

        #endregion
    }
}
