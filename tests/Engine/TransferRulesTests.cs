/*
 * Runs the engine's transfer step on real files in two temp folders. Each test writes files with
 * chosen write times and records in the manifest that "f.txt" was last synced at Synced with size
 * 3. It then queues a to-do item through Propagate, takes it back with GetNextItem, and hands it
 * to TransferAgent as a pair of session file objects. xUnit makes a new instance for each test, so
 * every test gets its own folders, manifest pair, Propagate and agent, and Dispose closes them and
 * deletes the root. Assertions check file contents, write times, the .WDSyncHistory folder and
 * Propagate.Pending.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using VelroTor.SyncOps.Sync;
using WDManifest;
using WDTransport.Factories;
using WDTransport.Functions;
using WDUtilities;
using Xunit;

namespace VelroTor.Tests.Engine
{
    /// <summary>
    /// The rules a transfer rests on: a to-do item of each operation, taken from the queue as the
    /// transfer loop takes it, between two local folders, and the conflicts the resolver settles.
    /// </summary>
    public class TransferRulesTests : IDisposable
    {
        /// <summary>
        /// The last-sync time in every manifest row; a file written at Synced matches its record,
        /// and one written an hour or two later differs from it.
        /// </summary>
        private static readonly DateTime Synced = new DateTime(2024, 1, 1, 10, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A GUID per instance keeps each test's folders apart from every other test's.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "vt-engine-" + Guid.NewGuid().ToString("N"));
        private readonly string left;
        private readonly string right;
        private readonly ISession leftSession;
        private readonly ISession rightSession;
        private readonly FileManifest manifest;
        private readonly Propagate propagate;
        private readonly TransferAgent agent;
        private readonly long pairID;

        public TransferRulesTests()
        {
            // The trailing separator lets later code build paths as left + "f.txt"; without it the
            // name would be glued onto the folder's own name.
            left = Path.Combine(root, "left") + Path.DirectorySeparatorChar;
            right = Path.Combine(root, "right") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(left);
            Directory.CreateDirectory(right);
            leftSession = SessionFactory.GetSession(left, root);
            rightSession = SessionFactory.GetSession(right, root);
            manifest = new FileManifest(Path.Combine(root, "manifest.db"));
            // The pair id links the manifest rows written by SetDone to the to-do items, and every
            // item in these tests carries it.
            pairID = manifest.AddPair(leftSession.Folder.Folder(left).TransportPath, rightSession.Folder.Folder(right).TransportPath);
            Log log = new Log();
            // One Log serves the Propagate, the agent and the resolver, and it discards
            // everything.
            propagate = new Propagate() { Manifest = manifest, NotifyEvents = new NotifyEvents(), SyncLog = log };
            // The resolver shares this manifest and Propagate with the agent, so it reads the same
            // last-sync rows and the same queue.
            agent = new TransferAgent()
            {
                ID = "engine",
                NotifyEvents = new NotifyEvents(),
                Propagate = propagate,
                SyncLog = log,
                TokenSource = new System.Threading.CancellationTokenSource(),
                ConflictResolver = new ConflictResolver() { ID = "engine", Manifest = manifest, Propagate = propagate, NotifyEvents = new NotifyEvents(), SyncLog = log }
            };
        }

        public void Dispose()
        {
            manifest.Dispose();
            leftSession.Dispose();
            rightSession.Dispose();
            // If the temp folder cannot be deleted, the error is ignored so cleanup cannot fail a
            // test.
            try
            {
                Directory.Delete(root, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copy, delete and rename, each found on either side: the other side follows, and what it
        /// replaces or deletes is kept in .WDSyncHistory.
        /// </summary>
        [Theory]
        [InlineData(ToDoOps.CopyLeftToRight)]
        [InlineData(ToDoOps.DeleteLeftItem)]
        [InlineData(ToDoOps.RenameLeftItem)]
        public void EachOperationReachesTheOtherSide(ToDoOps op)
        {
            // "old" is 3 bytes written at Synced, which matches the manifest row below, so the
            // right file counts as unchanged since the sync.
            Write(right + "f.txt", "old", Synced);
            manifest.SetDone(pairID, -1, "f.txt", 3, new PosixDateTime(Synced));
            IToDoItem item = new ToDoItem() { PairID = pairID, DirectoryID = -1, Name = "f.txt", Op = op };
            // The delete case writes no left file; the missing file is the deletion.
            switch (op)
            {
                case ToDoOps.CopyLeftToRight:
                    // Written an hour after Synced, so the copy replaces the right file and the
                    // replaced "old" goes to the Changed history.
                    Write(left + "f.txt", "new", Synced.AddHours(1));
                    break;
                case ToDoOps.RenameLeftItem:
                    // The rename keeps the synced content under the new name g.txt; the item
                    // carries both the new and the old name.
                    Write(left + "g.txt", "old", Synced);
                    item.Name = "g.txt";
                    item.OldName = "f.txt";
                    break;
            }

            Transfer(item);

            switch (op)
            {
                case ToDoOps.CopyLeftToRight:
                    Assert.Equal("new", File.ReadAllText(right + "f.txt"));
                    // The copy keeps the source's write time, not the time of copying.
                    Assert.Equal(Synced.AddHours(1), File.GetLastWriteTimeUtc(right + "f.txt"));
                    Assert.Equal("old", File.ReadAllText(Kept("Changed", "f-*.txt")));
                    break;
                case ToDoOps.DeleteLeftItem:
                    Assert.False(File.Exists(right + "f.txt"));
                    Assert.Equal("old", File.ReadAllText(Kept("Deleted", "f-*.txt")));
                    break;
                default:
                    Assert.False(File.Exists(right + "f.txt"));
                    Assert.Equal("old", File.ReadAllText(right + "g.txt"));
                    break;
            }
            // Once the item is done, nothing is left pending.
            Assert.Equal(0, propagate.Pending);
        }

        /// <summary>
        /// A file changed on both sides since the last sync: the newer one wins and the other
        /// stays beside it under a conflict name.
        /// </summary>
        [Fact]
        public void ChangedOnBothSidesKeepsBoth()
        {
            // Both sides differ from the record (times after Synced, and "right!" is 6 bytes), and
            // the right file is an hour newer, so it should win.
            Write(left + "f.txt", "left", Synced.AddHours(1));
            Write(right + "f.txt", "right!", Synced.AddHours(2));
            manifest.SetDone(pairID, -1, "f.txt", 3, new PosixDateTime(Synced));

            Transfer(new ToDoItem() { PairID = pairID, DirectoryID = -1, Name = "f.txt", Op = ToDoOps.CopyLeftToRight });

            Assert.Equal("right!", File.ReadAllText(left + "f.txt"));
            Assert.Equal("right!", File.ReadAllText(right + "f.txt"));
            // The losing left version stays beside the winner under a name matching "f
            // (Conflict-*).txt".
            Assert.Equal("left", File.ReadAllText(Directory.GetFiles(left, "f (Conflict-*).txt").Single()));
        }

        /// <summary>
        /// A copy cut off on its way leaves the destination as it was, and the item queued.
        /// </summary>
        [Fact]
        public void InterruptedCopyLeavesTheDestination()
        {
            Write(left + "f.txt", "new", Synced.AddHours(1));
            Write(right + "f.txt", "old", Synced);
            manifest.SetDone(pairID, -1, "f.txt", 3, new PosixDateTime(Synced));
            // The token is cancelled before the transfer starts, so the copy is cut off at once.
            agent.TokenSource.Cancel();

            Assert.ThrowsAny<OperationCanceledException>(() => Transfer(new ToDoItem() { PairID = pairID, DirectoryID = -1, Name = "f.txt", Op = ToDoOps.CopyLeftToRight }));

            Assert.Equal("old", File.ReadAllText(right + "f.txt"));
            // Taking an item with GetNextItem does not clear it from Pending; only a finished
            // transfer does, so the cut-off item still counts.
            Assert.Equal(1, propagate.Pending);
        }

        /// <summary>
        /// The other conflicts end in a copy, or in nothing: a delete of a file changed since the
        /// last sync restores it, a delete of a file that is back at its source is dropped, a
        /// rename whose old name is gone copies the new one, and the same file on both sides is
        /// left alone.
        /// </summary>
        [Theory]
        [InlineData(ToDoOps.DeleteLeftItem, "restored")]
        [InlineData(ToDoOps.DeleteRightItem, "back")]
        [InlineData(ToDoOps.RenameLeftItem, "copied")]
        [InlineData(ToDoOps.CopyLeftToRight, "same")]
        public void ConflictsTurnIntoCopiesOrNothing(ToDoOps op, string result)
        {
            IToDoItem item = new ToDoItem() { PairID = pairID, DirectoryID = -1, Name = "f.txt", Op = op };
            manifest.SetDone(pairID, -1, "f.txt", 3, new PosixDateTime(Synced));
            // restored: the left file is gone but the right one changed after the sync; back: both
            // sides hold the synced file although the item says the right one was deleted; copied:
            // the rename's old name never existed on the right; default: both sides equal the
            // record.
            switch (result)
            {
                case "restored":
                    Write(right + "f.txt", "changed", Synced.AddHours(1));
                    break;
                case "back":
                    Write(left + "f.txt", "old", Synced);
                    Write(right + "f.txt", "old", Synced);
                    break;
                case "copied":
                    Write(left + "g.txt", "old", Synced);
                    item.Name = "g.txt";
                    item.OldName = "f.txt";
                    break;
                default:
                    Write(left + "f.txt", "old", Synced);
                    Write(right + "f.txt", "old", Synced);
                    break;
            }

            Transfer(item);

            switch (result)
            {
                case "restored":
                    Assert.Equal("changed", File.ReadAllText(left + "f.txt"));
                    Assert.Equal("changed", File.ReadAllText(right + "f.txt"));
                    break;
                case "copied":
                    Assert.Equal("old", File.ReadAllText(right + "g.txt"));
                    break;
                default:
                    Assert.Equal("old", File.ReadAllText(left + "f.txt"));
                    Assert.Equal("old", File.ReadAllText(right + "f.txt"));
                    break;
            }
            // No case may delete or replace a right file, so no history folder may appear.
            Assert.False(Directory.Exists(Path.Combine(right, ".WDSyncHistory")));
        }

        /// <summary>
        /// Queues the item and takes it back as the transfer loop does, then transfers it.
        /// </summary>
        private void Transfer(IToDoItem item)
        {
            // ItemNew queues the item and GetNextItem must hand it back; x and ofY are progress
            // counts that no test checks.
            propagate.ItemNew(item, null);
            IToDoItem next;
            long x, ofY;
            Assert.True(propagate.GetNextItem(out next, out x, out ofY));
            // Temp paths are set up for this folder pair before each transfer.
            agent.SetupTempPaths(leftSession.Folder.Folder(left), rightSession.Folder.Folder(right));
            // Both file objects use next.Name, which for a rename is the new name.
            agent.Transfer(leftSession.Folder.File(left + next.Name), rightSession.Folder.File(right + next.Name), next);
        }

        private string Kept(string kind, string pattern)
        {
            // Single expects exactly one kept copy; the wildcard covers whatever the history adds
            // after "f-".
            return Directory.GetFiles(Path.Combine(right, ".WDSyncHistory", kind), pattern).Single();
        }

        private static void Write(string path, string text, DateTime modified)
        {
            File.WriteAllText(path, text);
            // Set after writing, because writing sets the time to now.
            File.SetLastWriteTimeUtc(path, modified);
        }

        /// <summary>
        /// Drops every message, so no test depends on logging.
        /// </summary>
        private class Log : ISyncLog
        {
            public void LogMessage(string message, MethodBase method)
            {
            }

            public void LogException(string message, Exception ex, MethodBase method)
            {
            }

            public void LogDebug(string message, Exception ex = null, MethodBase method = null)
            {
            }
        }
    }
}
