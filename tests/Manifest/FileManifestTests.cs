using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using WDManifest;
using Xunit;

namespace VelroTor.Tests.Manifest
{
    public class FileManifestTests
    {
        [Fact]
        public void PairsAreAddedOnceAndReadBack()
        {
            using (var db = new TempDatabase("pairs.db3"))
            using (var manifest = new FileManifest(db.FileName))
            {
                long first = manifest.AddPair(@"C:\Users\a\Sync", @"mycloud:SERIAL\Public\Sync");
                long second = manifest.AddPair(@"C:\Users\a\Photos", @"mycloud:SERIAL\Public\Photos");

                // Adding a pair that exists gives -1 and no new row, so the total stays 2.
                Assert.Equal(-1L, manifest.AddPair(@"C:\Users\a\Sync", @"mycloud:SERIAL\Public\Sync"));
                Assert.Equal(2, manifest.GetTotalPairs());
                // Pairs come back in the order they were added.
                Assert.Equal(new[] { @"C:\Users\a\Sync", @"C:\Users\a\Photos" }, manifest.GetPairs().Select(x => x.Item1));
                long id;
                Assert.True(manifest.GetPairID(@"C:\Users\a\Photos", @"mycloud:SERIAL\Public\Photos", out id));
                Assert.Equal(second, id);
                string left = null, right = null;
                Assert.True(manifest.GetPair(first, ref left, ref right));
                Assert.Equal(@"mycloud:SERIAL\Public\Sync", right);
            }
        }

        [Fact]
        public void UnknownPairIDIsRefused()
        {
            using (var db = new TempDatabase("pairs.db3"))
            using (var manifest = new FileManifest(db.FileName))
            {
                string left = null, right = null;
                // An unknown ID gives false and leaves the ref values as they were.
                Assert.False(manifest.GetPair(42, ref left, ref right));
                Assert.Null(left);
                // Queue and done rows for a pair ID that does not exist are refused by the
                // database; the same rows pass once the pair exists.
                Assert.Throws<SQLiteException>(() => manifest.SetToDo(new ToDoItem("a.txt", ToDoOps.CopyLeftToRight, false) { PairID = 42 }));
                Assert.Throws<SQLiteException>(() => manifest.SetDone(42, -1, "a.txt", 1, 1));
                long pairID = manifest.AddPair("left", "right");
                Assert.True(manifest.SetToDo(new ToDoItem("a.txt", ToDoOps.CopyLeftToRight, false) { PairID = pairID }));
                Assert.True(manifest.SetDone(pairID, -1, "a.txt", 1, 1));
            }
        }

        [Fact]
        public void CursorIsSetReplacedAndDeleted()
        {
            using (var db = new TempDatabase("cursor.db3"))
            using (var manifest = new FileManifest(db.FileName))
            {
                string cursor = null, files = null, folders = null;
                manifest.SetCursor("/Public/Sync", "c1", "f1", null);
                // A second cursor for the same path replaces the first, including the folders
                // value that was null.
                manifest.SetCursor("/Public/Sync", "c2", "f2", "d2");

                Assert.True(manifest.GetCursor("/Public/Sync", ref cursor, ref files, ref folders));
                Assert.Equal(new[] { "c2", "f2", "d2" }, new[] { cursor, files, folders });
                manifest.DelCursor("/Public/Sync");
                Assert.False(manifest.GetCursor("/Public/Sync", ref cursor, ref files, ref folders));
            }
        }

        [Fact]
        public void QueueGivesLiveChangesThenScansThenFolderThenFileDeletes()
        {
            using (var db = new TempDatabase("todo.db3"))
            using (var manifest = new FileManifest(db.FileName))
            {
                long pairID = manifest.AddPair("left", "right");
                // Added out of order. The queue must give live copies first, then scanned ones
                // (fourth argument), then folder deletes, then file deletes; an item with op None
                // never comes out.
                var items = new[]
                {
                    new ToDoItem("file.txt", ToDoOps.DeleteRightItem, false),
                    new ToDoItem("folder", ToDoOps.DeleteLeftItem, true),
                    new ToDoItem("scanned.txt", ToDoOps.CopyRightToLeft, false, true),
                    new ToDoItem("live.txt", ToDoOps.CopyLeftToRight, false),
                    new ToDoItem("nothing.txt", ToDoOps.None, false),
                };
                foreach (var item in items)
                {
                    item.PairID = pairID;
                    Assert.True(manifest.SetToDo(item));
                }

                var order = new List<string>();
                long recordID;
                IToDoItem next;
                while (manifest.GetHighestPriorityToDo(out recordID))
                {
                    Assert.True(manifest.GetToDo(recordID, out next));
                    order.Add(next.Name);
                    // Marking an item done takes it out of the queue, which is what ends the loop.
                    manifest.SetToDoAsDone(recordID);
                }
                Assert.Equal(new[] { "live.txt", "scanned.txt", "folder", "file.txt" }, order);
            }
        }

        [Fact]
        public void CountsFollowTheQueueAndRunningCountsKeepDoneItemsUntilUpdated()
        {
            using (var db = new TempDatabase("counts.db3"))
            using (var manifest = new FileManifest(db.FileName))
            {
                long pairID = manifest.AddPair("left", "right");
                var big = new ToDoItem("big.bin", ToDoOps.CopyLeftToRight, false) { PairID = pairID, Size = 1000 };
                var small = new ToDoItem("small.txt", ToDoOps.CopyLeftToRight, false) { PairID = pairID, Size = 10 };
                manifest.SetToDo(big);
                manifest.SetToDo(small);
                small.Size = 20;
                // Setting the same item again replaces its size (10 → 20) rather than adding a
                // second row.
                manifest.SetToDo(small);
                manifest.SetToDoAsDone(big.RecordID);

                long actual, running;
                ulong actualBytes, runningBytes;
                manifest.GetToDoCounts(out actual, out running, out actualBytes, out runningBytes);
                // actual counts only the queued "small" (20 bytes). running still counts "big"
                // though it is done: 1000 + 20 = 1020 bytes.
                Assert.Equal(new[] { 1L, 2L }, new[] { actual, running });
                Assert.Equal(new[] { 20UL, 1020UL }, new[] { actualBytes, runningBytes });
                // Only after this do the running counts drop the done item: 1 item, 20 bytes.
                manifest.UpdateToDoCounts();
                manifest.GetToDoCounts(out actual, out running, out actualBytes, out runningBytes);
                Assert.Equal(new[] { 1L, 1L }, new[] { actual, running });
                Assert.Equal(20UL, runningBytes);
            }
        }

        [Fact]
        public void ErrorsAndConflictsAreRecordedAndLeaveTheQueue()
        {
            using (var db = new TempDatabase("conflicts.db3"))
            using (var manifest = new FileManifest(db.FileName))
            {
                long pairID = manifest.AddPair("left", "right");
                var failed = new ToDoItem("failed.txt", ToDoOps.CopyLeftToRight, false) { PairID = pairID };
                var conflicted = new ToDoItem("conflict.txt", ToDoOps.CopyRightToLeft, false) { PairID = pairID };
                manifest.SetToDo(failed);
                manifest.SetToDo(conflicted);
                failed.CreateErrorID();
                // Items with an error or a conflict leave the queue, so GetHighestPriorityToDo
                // finds nothing.
                manifest.SetToDoError(failed.RecordID, failed.ErrorID);
                conflicted.CreateConflictID();
                conflicted.ConflictType = ConflictTypes.Copy;
                conflicted.ResolutionType = ResolutionTypes.RenameSource;
                // Setting the item again stores its conflict ID, conflict type and resolution.
                manifest.SetToDo(conflicted);

                Assert.Equal(new[] { failed.RecordID }, manifest.GetToDoErrors());
                Assert.Equal(new[] { conflicted.RecordID }, manifest.GetToDoConflictsWithResolutions());
                long recordID;
                Assert.False(manifest.GetHighestPriorityToDo(out recordID));
                IToDoItem stored;
                Assert.True(manifest.GetToDo(pairID, conflicted.DirectoryID, "conflict.txt", out stored));
                Assert.Equal(conflicted.ConflictID, stored.ConflictID);
                Assert.Equal(ConflictTypes.Copy, stored.ConflictType);
                Assert.Equal(ResolutionTypes.RenameSource, stored.ResolutionType);
                Assert.True(manifest.GetToDo(failed.RecordID, out stored));
                Assert.Equal(failed.ErrorID, stored.ErrorID);
            }
        }

        [Fact]
        public void DoneIsRecordedAndUpdated()
        {
            using (var db = new TempDatabase("done.db3"))
            using (var manifest = new FileManifest(db.FileName))
            {
                long pairID = manifest.AddPair("left", "right");
                // The directory is stored from its parts; the same parts give the same ID, and
                // reading it back joins them as "docs\img\".
                long directoryID = manifest.GetDirectoryID(new[] { @"docs\", @"img\" });
                manifest.SetDone(pairID, directoryID, "a.jpg", 5, 100);
                // A second SetDone for the same name replaces size and time (5/100 → 7/200).
                manifest.SetDone(pairID, directoryID, "a.jpg", 7, 200);

                ulong size = 0;
                uint modified = 0;
                // Names are matched without regard to case: "A.JPG" finds "a.jpg".
                Assert.True(manifest.GetDone(pairID, directoryID, "A.JPG", ref size, ref modified));
                Assert.Equal(new[] { 7UL, 200UL }, new[] { size, modified });
                Assert.Equal(@"docs\img\", manifest.GetDirectory(directoryID));
                Assert.Equal(directoryID, manifest.GetDirectoryID(new[] { @"docs\", @"img\" }));
            }
        }

        [Fact]
        public void DeletingAPairDeletesItsQueueAndDoneItems()
        {
            using (var db = new TempDatabase("cascade.db3"))
            using (var manifest = new FileManifest(db.FileName))
            {
                long pairID = manifest.AddPair("left", "right");
                long otherID = manifest.AddPair("left2", "right2");
                manifest.SetToDo(new ToDoItem("a.txt", ToDoOps.CopyLeftToRight, false) { PairID = pairID, Size = 3 });
                manifest.SetToDo(new ToDoItem("b.txt", ToDoOps.CopyLeftToRight, false) { PairID = otherID, Size = 4 });
                manifest.SetDone(pairID, -1, "c.txt", 1, 1);

                // Deleting a pair by its two paths removes its queue and done rows only. The other
                // pair's item and its 4 bytes stay counted.
                Assert.True(manifest.DeletePair("left", "right"));
                IToDoItem item;
                // Items queued without a directory are looked up under directory 0.
                Assert.False(manifest.GetToDo(pairID, 0, "a.txt", out item));
                Assert.True(manifest.GetToDo(otherID, 0, "b.txt", out item));
                ulong size = 0;
                uint modified = 0;
                Assert.False(manifest.GetDone(pairID, -1, "c.txt", ref size, ref modified));
                long actual, running;
                ulong actualBytes, runningBytes;
                manifest.GetToDoCounts(out actual, out running, out actualBytes, out runningBytes);
                Assert.Equal(1L, actual);
                Assert.Equal(4UL, actualBytes);
            }
        }
    }
}
