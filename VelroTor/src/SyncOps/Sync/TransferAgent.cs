using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

using WDManifest;
using WDTransport.Factories;
using WDTransport.Functions;
using WDUtilities;

namespace VelroTor.SyncOps.Sync
{
    /// <summary>
    /// Carries out the to-do items between the two sides of a pair. Each file item goes through
    /// the conflict resolver first. A file that a transfer replaces or deletes is kept in the
    /// share's .WDSyncHistory, under Changed or Deleted, named with the time it was kept.
    /// </summary>
    public class TransferAgent : ITransferAgent
    {
        #region Constants

        public const string ChangedFolderName = "Changed";
        public const string DeletedFolderName = "Deleted";

        /// <summary>
        /// Put between the name and the extension of a kept version: report-2024-01-31_12-00-00-000.docx.
        /// </summary>
        public const string VersionFormat = "-yyyy-MM-dd_HH-mm-ss-fff";

        /// <summary>
        /// Starts the temporary name a copy is written to beside its destination; names that start
        /// with it are temporary files, which are never synced themselves.
        /// </summary>
        public const string TempPrefix = "~";

        #endregion

        #region Private Members

        private HostTypes HostType = HostTypes.Unknown;

        /// <summary>
        /// The right side's session of the item being transferred; the history is kept there.
        /// </summary>
        private ISession RightSession;

        /// <summary>
        /// The local (left) item being transferred, which the file events name.
        /// </summary>
        private IItem LeftItem;

        #endregion

        #region Properties

        public String ID { protected get; set; }
        public String FriendlyName { protected get; set; }
        public IConflictResolver ConflictResolver { protected get; set; }
        public INotifyEvents NotifyEvents { protected get; set; }
        public IPropagate Propagate { protected get; set; }
        public ISyncLog SyncLog { protected get; set; }
        public CancellationTokenSource TokenSource { get; set; }

        #endregion

        #region Functions

        public HostTypes GetHostType()
        {
            return HostType;
        }

        /// <summary>
        /// Called once a run for each pair; notes how the right side is reached.
        /// </summary>
        public void SetupTempPaths(IFolder left, IFolder right)
        {
            HostType = right.Session is ISessionMyCloud ? HostTypes.LAN : HostTypes.Local;
        }

        /// <summary>
        /// Creates the folder a copy goes to, with the folders above it.
        /// </summary>
        public void VerifyPaths(IFolder left, IFolder right, IToDoItem item)
        {
            switch (item.Op)
            {
                case ToDoOps.CopyLeftToRight:
                    CreateFolder(right);
                    break;
                case ToDoOps.CopyRightToLeft:
                    CreateFolder(left);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A delete or rename found on one side is carried out on the other; a copy goes the way
        /// the resolver leaves it. Errors go to the caller, which records them on the item.
        /// </summary>
        public void Transfer(IFile leftFile, IFile rightFile, IToDoItem item)
        {
            RightSession = rightFile.Session;
            LeftItem = leftFile;
            ResolutionInfo resolution = ConflictResolver.CheckForConflict(leftFile, rightFile, item);
            item = resolution.NewToDoItem;
            if (item.ConflictType != ConflictTypes.None)
            {
                KeepConflict(resolution, item);
            }
            switch (item.Op)
            {
                case ToDoOps.CopyLeftToRight:
                    Copy(leftFile, rightFile, item);
                    break;
                case ToDoOps.CopyRightToLeft:
                    Copy(rightFile, leftFile, item);
                    break;
                case ToDoOps.DeleteLeftItem:
                    Delete(rightFile, item);
                    break;
                case ToDoOps.DeleteRightItem:
                    Delete(leftFile, item);
                    break;
                case ToDoOps.RenameLeftItem:
                    Rename(rightFile, item);
                    break;
                case ToDoOps.RenameRightItem:
                    Rename(leftFile, item);
                    break;
                default:
                    break;
            }
            Propagate.SetItemDone(item);
        }

        public void Transfer(IFolder leftFolder, IFolder rightFolder, IToDoItem item)
        {
            RightSession = rightFolder.Session;
            LeftItem = leftFolder;
            switch (item.Op)
            {
                case ToDoOps.DeleteLeftItem:
                    Delete(rightFolder, item);
                    break;
                case ToDoOps.DeleteRightItem:
                    Delete(leftFolder, item);
                    break;
                case ToDoOps.RenameLeftItem:
                    Rename(rightFolder, item);
                    break;
                case ToDoOps.RenameRightItem:
                    Rename(leftFolder, item);
                    break;
                default:
                    break;
            }
            Propagate.SetItemDone(item);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Both sides changed the file: the version the copy would replace keeps its content under
        /// a conflict name on its side, from where it is synced like any new file.
        /// </summary>
        private void KeepConflict(ResolutionInfo resolution, IToDoItem item)
        {
            string kept = item.Name;
            if (item.ResolutionType == ResolutionTypes.RenameSource && resolution.Rename != null && resolution.Rename.Exists)
            {
                IFile file = resolution.Rename;
                kept = string.Format("{0} (Conflict{1}){2}", Path.GetFileNameWithoutExtension(file.Name), DateTime.Now.ToString(VersionFormat), Path.GetExtension(file.Name));
                file.Move(file.PathHelper.Combine(file.Parent.TransportPath, kept, '\\'), false);
            }
            SyncLog.LogMessage(string.Format("Conflict: {0}, kept as {1}", item, kept), MethodBase.GetCurrentMethod());
            NotifyEvents.RaiseFileConflictEvent(ID, FriendlyName, item.Name, kept);
        }

        /// <summary>
        /// The copy is written to a temporary name beside the destination, noted on the to-do item,
        /// and replaces the destination only when complete: an interrupted copy leaves it as it was.
        /// </summary>
        private void Copy(IFile from, IFile to, IToDoItem item)
        {
            CreateFolder(to.Parent);
            IFile temp = to.Parent.File(TempPrefix + to.Name);
            item.TempName = temp.Name;
            item.TempSize = from.Size;
            Propagate.SetToDoTempInfo(item);
            ThrottleInfo throttle = new ThrottleInfo(from.Session is ISessionMyCloud ? from.Session : to.Session, from.Size);
            DateTime start = DateTime.Now;
            int lastPercent = -1;
            temp.Copy(from, TokenSource.Token, true, (x, copied, total) =>
            {
                int percent = total == 0 ? 100 : (int)(copied * 100 / total);
                if (percent != lastPercent)
                {
                    lastPercent = percent;
                    NotifyEvents.RaiseFileCopyProgressEvent(ID, FriendlyName, from.Name, percent);
                }
                if (throttle.ShouldThrottle && throttle.UpdateThrottleInfo(start, DateTime.Now, copied).WaitTime > 0)
                {
                    Thread.Sleep(throttle.WaitTime * 1000);
                }
            });
            if (to.Exists)
            {
                KeepVersion(to, item, ChangedFolderName);
            }
            temp.Move(to.TransportPath, true);
            to.LastWriteTimeUTC = from.LastWriteTimeUTC;
            item.Size = from.Size;
            item.LastWriteTime = new PosixDateTime(from.LastWriteTimeUTC);
            Journal(item, to, to.Name, true);
            NotifyEvents.RaiseFileCopiedEvent(ID, FriendlyName, to.Name, LeftItem.FullName);
        }

        private void Delete(IItem item, IToDoItem toDo)
        {
            if (!item.Exists)
            {
                return;
            }
            KeepVersion(item, toDo, DeletedFolderName);
            if (item.Exists)
            {
                item.Delete();
            }
            Journal(toDo, item, item.Name, false);
            NotifyEvents.RaiseFileDeletedEvent(ID, FriendlyName, item.FullName);
        }

        /// <summary>
        /// item is the new name on the side to rename; a folder of that name that exists already
        /// takes what the old folder holds and the old folder goes to the history.
        /// </summary>
        private void Rename(IItem item, IToDoItem toDo)
        {
            string oldPath = item.PathHelper.Combine(item.Parent.TransportPath, toDo.OldName, '\\');
            IItem old = item is IFolder ? (IItem)item.Session.Folder.Folder(oldPath) : item.Session.Folder.File(oldPath);
            if (item is IFolder && item.Exists)
            {
                IFolder target = (IFolder)item;
                foreach (IItem child in ((IFolder)old).Items(FilterBy.FilesAndFolders, "*").ToArray())
                {
                    IItem existing = child is IFolder ? (IItem)target.Folder(child.Name) : target.File(child.Name);
                    if (!existing.Exists)
                    {
                        child.Move(existing.TransportPath, false);
                    }
                }
                Delete(old, toDo);
                return;
            }
            if (item.Exists)
            {
                KeepVersion(item, toDo, ChangedFolderName);
            }
            old.Move(item.TransportPath, false);
            Journal(toDo, item, toDo.OldName, false);
            Journal(toDo, item, item.Name, true);
            NotifyEvents.RaiseFileRenamedEvent(ID, FriendlyName, toDo.OldName, item.Name, LeftItem.FullName);
        }

        /// <summary>
        /// Records what a transfer left on a side in that side's journal, so that the side's next
        /// scan does not take the transfer's own change for a new one.
        /// </summary>
        private void Journal(IToDoItem toDo, IItem item, string name, bool exists)
        {
            try
            {
                string directory = toDo.DirectoryID < 0 ? string.Empty : Propagate.GetDirectory(toDo.DirectoryID);
                ToDoOps side = ReferenceEquals(item.Session, RightSession) ? ToDoOps.CopyRightToLeft : ToDoOps.CopyLeftToRight;
                long journalDirectoryID = Propagate.Manifest.GetJournalDirectoryID(FileSystemChanges.JournalTokens(toDo.PairID, side, directory));
                if (exists)
                {
                    Propagate.Manifest.SetJournalItem(toDo.PairID, name, (long)(toDo.IsDirectory ? 0 : toDo.Size), toDo.LastWriteTime, toDo.IsDirectory, journalDirectoryID);
                }
                else
                {
                    Propagate.Manifest.DeleteJournalItem(toDo.PairID, name, journalDirectoryID);
                }
            }
            catch (Exception ex)
            {
                SyncLog.LogException(name, ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Keeps the present version of an item in the history: moved there on the right side,
        /// copied there from the left.
        /// </summary>
        private void KeepVersion(IItem item, IToDoItem toDo, string kind)
        {
            try
            {
                string left = null;
                string right = null;
                if (!Propagate.Manifest.GetPair(toDo.PairID, ref left, ref right))
                {
                    return;
                }
                string versionName = string.Format("{0}{1}{2}", Path.GetFileNameWithoutExtension(item.Name), DateTime.Now.ToString(VersionFormat), item is IFolder ? string.Empty : Path.GetExtension(item.Name));
                IFolder history = HistoryFolder(RightSession.Folder.Folder(right), toDo, kind);
                CreateFolder(history);
                if (ReferenceEquals(item.Session, RightSession))
                {
                    item.Move(history.PathHelper.Combine(history.TransportPath, versionName, '\\'), true);
                }
                else
                {
                    CopyTo(item, history, versionName);
                }
            }
            catch (Exception ex)
            {
                SyncLog.LogException(string.Format("Keep version of {0}", item.FullName), ex, MethodBase.GetCurrentMethod());
                throw;
            }
        }

        /// <summary>
        /// The history folder of an item's folder: on a device in the share of the pair, else in
        /// the right pair folder; below it Changed or Deleted and the folder's path in the share.
        /// </summary>
        private IFolder HistoryFolder(IFolder rightRoot, IToDoItem toDo, string kind)
        {
            IFolder baseFolder = rightRoot;
            string inner = string.Empty;
            if (rightRoot.Session is ISessionMyCloud)
            {
                string[] segments = Segments(rightRoot.TransportPath).Skip(Segments(rightRoot.Session.Folder.TransportPath).Length).ToArray();
                baseFolder = rightRoot.Session.Folder.Folder(rightRoot.PathHelper.Combine(rightRoot.Session.Folder.TransportPath, segments[0], '\\'));
                inner = string.Concat(segments.Skip(1).Select(x => x + Path.DirectorySeparatorChar));
            }
            string directory = toDo.DirectoryID < 0 ? string.Empty : Propagate.GetDirectory(toDo.DirectoryID);
            string path = string.Format("{0}{4}{1}{4}{2}{3}", FileSystemChanges.HistoryFolderName, kind, inner, directory, Path.DirectorySeparatorChar);
            return baseFolder.Folder(path);
        }

        /// <summary>
        /// Copies a file or a folder tree into a folder of another session.
        /// </summary>
        private void CopyTo(IItem item, IFolder folder, string name)
        {
            if (item is IFolder)
            {
                IFolder target = folder.Folder(name);
                CreateFolder(target);
                foreach (IItem child in ((IFolder)item).Items(FilterBy.FilesAndFolders, "*").ToArray())
                {
                    CopyTo(child, target, child.Name);
                }
                return;
            }
            IFile file = folder.File(name);
            file.Copy((IFile)item, TokenSource.Token, true);
            file.LastWriteTimeUTC = item.LastWriteTimeUTC;
        }

        private static string[] Segments(string path)
        {
            return (path ?? string.Empty).Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static void CreateFolder(IFolder folder)
        {
            if (folder == null || folder.Exists)
            {
                return;
            }
            CreateFolder(folder.Parent);
            folder.Create();
        }

        #endregion
    }
}
