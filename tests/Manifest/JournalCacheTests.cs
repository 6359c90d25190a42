using System.Collections.Generic;
using System.IO;
using System.Linq;
using WDManifest;
using WDTransport.Factories;
using WDTransport.Functions;
using WDUtilities;
using Xunit;

namespace VelroTor.Tests.Manifest
{
    /// <summary>
    /// The journal of a local folder listed through the local-disk transport, as the sync engine
    /// keeps it.
    /// </summary>
    public class JournalCacheTests
    {
        /// <summary>
        /// The listing is copied into a list before the enumeration is disposed, so callers can use
        /// it after the using block ends.
        /// </summary>
        private static List<IItem> List(IFolder folder)
        {
            using (IItems<IItem> items = folder.Items())
            {
                return items.ToList();
            }
        }

        private static string[] Names(IEnumerable<IItem> items)
        {
            return items.Select(x => x.Name).OrderBy(x => x).ToArray();
        }

        [Fact]
        public void ChangesAreTheDifferencesFromTheStoredListing()
        {
            using (var db = new TempDatabase("journal.db3"))
            using (var manifest = new FileManifest(db.FileName))
            using (ISession session = SessionFactory.GetSession(db.Folder + Path.DirectorySeparatorChar))
            {
                long pairID = manifest.AddPair(db.Folder, "right");
                IFolder folder = session.Folder.Folder("sync");
                folder.Create();
                File.WriteAllText(Path.Combine(folder.FullName, "same.txt"), "1");
                File.WriteAllText(Path.Combine(folder.FullName, "grows.txt"), "1");
                File.WriteAllText(Path.Combine(folder.FullName, "goes.txt"), "1");
                File.WriteAllText(Path.Combine(folder.FullName, "recorded.txt"), "1");
                // Tokens are the folder's path below the session root, one token a folder, each
                // ending in the separator.
                var tokens = new[] { "sync" + Path.DirectorySeparatorChar };
                IJournalCache journal = manifest;
                // Stores the listing taken with one byte in each file as the journal the later
                // changes are measured against.
                journal.SetCurrent(pairID, tokens, List(folder));
                // The count for the -wal file is taken after the journal is stored, so the check
                // at the end sees only what GetChanges leaves open.
                int connections = db.OpenCount(db.FileName + "-wal");

                File.WriteAllText(Path.Combine(folder.FullName, "grows.txt"), "12");
                File.Delete(Path.Combine(folder.FullName, "goes.txt"));
                // recorded.txt changes on disk to two bytes, but the journal is then given that
                // size and its new write time, so it must not come back as changed.
                File.WriteAllText(Path.Combine(folder.FullName, "recorded.txt"), "12");
                uint modified = new PosixDateTime(File.GetLastWriteTimeUtc(Path.Combine(folder.FullName, "recorded.txt")));
                manifest.SetJournalItem(pairID, "recorded.txt", 2, modified, false, manifest.GetJournalDirectoryID(tokens));
                folder.Folder("new").Create();
                IEnumerable<IItem> added, deleted, changed;
                // Expected: "new" added, goes.txt deleted, grows.txt changed from 1 to 2 bytes;
                // same.txt and recorded.txt match the journal.
                journal.GetChanges(pairID, folder, tokens, List(folder), out added, out deleted, out changed);

                Assert.Equal(new[] { "new" }, Names(added));
                // goes.txt is no longer on disk, yet the deleted item still comes back as a file.
                Assert.Equal("goes.txt", Assert.IsAssignableFrom<IFile>(Assert.Single(deleted)).Name);
                Assert.Equal(new[] { "grows.txt" }, Names(changed));
                Assert.Equal(connections, db.OpenCount(db.FileName + "-wal"));
            }
        }

        [Fact]
        public void DeletingAFolderFromTheJournalDeletesTheJournalBelowIt()
        {
            using (var db = new TempDatabase("journal.db3"))
            using (var manifest = new FileManifest(db.FileName))
            using (ISession session = SessionFactory.GetSession(db.Folder + Path.DirectorySeparatorChar))
            {
                long pairID = manifest.AddPair(db.Folder, "right");
                IFolder folder = session.Folder.Folder("sync");
                folder.Folder("sub").Create();
                File.WriteAllText(Path.Combine(folder.Folder("sub").FullName, "a.txt"), "1");
                var tokens = new[] { "sync" + Path.DirectorySeparatorChar };
                // subTokens is "sync/" then "sub/", so sub's journal is kept apart from its
                // parent's.
                var subTokens = tokens.Concat(new[] { "sub" + Path.DirectorySeparatorChar });
                manifest.SetCurrent(pairID, tokens, List(folder));
                manifest.SetCurrent(pairID, subTokens, List(folder.Folder("sub")));

                // The entry for "sub" is found under its parent's directory ID, so the delete
                // reports true.
                Assert.True(manifest.DeleteJournalItem(pairID, "sub", manifest.GetJournalDirectoryID(tokens)));
                IEnumerable<IItem> added, deleted, changed;
                // sub's own journal went with its entry, so a.txt, still on disk, is reported as
                // added.
                manifest.GetChanges(pairID, folder.Folder("sub"), subTokens, List(folder.Folder("sub")), out added, out deleted, out changed);
                Assert.Equal(new[] { "a.txt" }, Names(added));
            }
        }
    }
}
