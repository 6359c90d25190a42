/*
 * Finds the changes on one side of a sync. Dependencies come in through setters, BeginMonitoring
 * and EndMonitoring add and drop pairs, and PropagateChanges scans one pair or every watched pair
 * and queues what changed through Propagate. In FileSystemChanges, StartMonitoring makes the side
 * watch its pairs on disk from then on, and Dispose stops every watcher.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

using WDManifest;
using WDOrionAPI;
using WDOrionAPI.Common;
using WDTransport.Factories;
using WDTransport.Functions;
using WDLog;


namespace VelroTor.SyncOps.Sync
{
    public interface IFileSystemChanges : IDisposable
    {
        #region Properties

        IPropagate Propagate { set; }
        IJournalCache JournalCache { set; }
        INotifyEvents NotifyEvents { set; }
        ISyncLog SyncLog { set; }
        String UUID { get; }
        String ID { get; set; }
        ISession Session { get; set; }
        ToDoOps CopyOp { set; }
        ToDoOps DeleteOp { set; }
        ToDoOps RenameOp { set; }
        CancellationTokenSource TokenSource { set; }
        #endregion

        #region Functions

        void PropagateChanges(Int64 pairID, IFolder from, IFolder to, Boolean compareTo, String cursor, String filesHash, String foldersHash, CancellationToken token);
        /// <summary>
        /// An exception from one pair goes to handleException with that pair's ID, and the scan
        /// goes on with the next pair.
        /// </summary>
        void PropagateChanges(CancellationToken token, Action<Exception, Int64> handleException);
        void StartMonitoring(ISession session);
        void BeginMonitoring(long pairID, IFolder from, IFolder to);
        void EndMonitoring(Int64 pairID);
        bool IsWatching(Tuple<String, String> pair);
        String WatchFolder(String path);
        bool ShareMissing(String path);
        bool RootFolderMissing(String path);
        #endregion
    }
}
