using System;
using System.Linq;
using WDTransport;
using WDTransport.Functions;
using WDManifest;
using WDUtilities;

namespace VelroTor.SyncOps.Sync
{
    public class ConflictResolver : IConflictResolver
    {
        #region Properties
        /// <summary>
        /// Gets or sets the sync log.
        /// </summary>
        /// <value>The sync log.</value>
        public ISyncLog SyncLog
        {
            // Callers may only set the logger. Reads are limited to this class and subclasses.
            // Logging is called without a null check, so it must be set before CheckForConflict
            // runs.
            protected get;
            set;
        }

        /// <summary>
        /// Gets or sets the manifest.
        /// </summary>
        /// <value>The manifest.</value>
        public IFileManifest Manifest
        {
            protected get;
            set;
        }

        /// <summary>
        /// Gets or sets the propagate.
        /// </summary>
        /// <value>The propagate.</value>
        public IPropagate Propagate
        {
            protected get;
            set;
        }

        public INotifyEvents NotifyEvents
        {
            protected get;
            set;
        }

        public string ID
        {
            protected get;
            set;
        }
        #endregion

        private IToDoItem CheckCopy(IFile from, IFile to, ToDoOps opWhenFromNewer, ToDoOps opWhenToNewer, ToDoOps opRenameWhenFromNewer, ToDoOps opRenameWhenToNewer, IToDoItem item)
        {
            IToDoItem result = item;

            // A missing target means a plain copy with nothing to overwrite, so the item is
            // returned untouched.
            if( to.Exists == false )
            {
                return result;
            }

            // The file to copy has vanished since the item was queued, so the copy is dropped
            // rather than failing later.
            if (from.Exists == false)
            {
                result.Op = ToDoOps.None;
                return result;
            }

            PosixDateTime destModified = new PosixDateTime(to.LastWriteTimeUTC);
            PosixDateTime sourceModified = new PosixDateTime(from.LastWriteTimeUTC);

            // Check for lazy sync, where nothing has changed on either side
            if ((sourceModified == destModified) && (from.Size == to.Size))
            {
                result.Op = ToDoOps.None;
                return result;
            }

            // A file has changed at the dest which was not synced to source - need
            //  to rename the source file and download
            if (result.Recorded)
            {
                // Times are compared as whole POSIX seconds through the uint cast. A dest that was
                // rewritten within the same second at the same size is therefore not seen as
                // changed.
                if ((result.RecordedLastWriteTime != (uint)destModified) ||
                    (result.RecordedSize != to.Size))
                {
                    result.ConflictType = ConflictTypes.Copy;
                    result.ResolutionType = ResolutionTypes.RenameSource;
                    SyncLog.LogDebug(string.Format("Conflicted copy: Destination has changed since last synced - dest file = {0}, dest size = {1}, dest modified = {2}, recorded file = {3}, recorded size = {4}, recorded modified = {5}. ",
                        to.FriendlyPath, to.Size, destModified.PosixTime, result.Name, result.Size, result.RecordedLastWriteTime));
                }
            }

            // We only care about renames that have changed, everything else is a simple download
            //  overwriting the source (which we know is the newer)
            if ((result.Recorded == false) || (result.ConflictType != ConflictTypes.None))
            {
                bool fromNewer = false;

                // Check which one needs to be the rename and download
                if (sourceModified < destModified)
                {
                    result.Op = opWhenToNewer;
                    result.ResolutionOp = opRenameWhenToNewer;

                    // Need to update the values in the dest file since it's newer and the one that
                    //  will be downloaded
                    result.Size = to.Size;
                    result.LastWriteTime = (uint)destModified;
                }
                else
                {
                    fromNewer = true;
                    result.Op = opWhenFromNewer;
                    result.ResolutionOp = opRenameWhenFromNewer;

                    // Need to update the values in the source file since it's newer and the one that
                    //  will be downloaded
                    result.Size = from.Size;
                    result.LastWriteTime = (uint)sourceModified;
                }

                SyncLog.LogDebug(string.Format("Conflicted copy: Source newer = {0} - Source name = {1}, source size = {2}, source modified = {3}, dest name = {4}, dest size = {5}, dest modified = {6}, recorded name = {7}, recorded size = {8}, recorded modified = {9}.",
                    fromNewer.ToString(), from.FriendlyPath, from.Size, sourceModified.PosixTime, to.FriendlyPath, to.Size, destModified.PosixTime, result.Name, result.Size, result.RecordedLastWriteTime));
            }


            return result;
        }

        private IToDoItem CheckDelete(IFile dest, IFile source, ToDoOps op, IToDoItem item)
        {
            IToDoItem result = item;

            string ext = System.IO.Path.GetExtension(dest.Name);
            if (ext.StartsWith(".xls", StringComparison.InvariantCultureIgnoreCase) == true)
            {
                System.Threading.Thread.Sleep(1000);
            }

            // The dest delete exists at source - revert the delete
            if (source.Exists == true)
            {
                SyncLog.LogDebug(string.Format("Conflicted delete: Source exists, do not delete - {0}.",
                    item.Name));

                result.Op = ToDoOps.None;
                return result;
            }

            // The dest is already deleted - ignore the delete
            if (dest.Exists == false)
            {
                SyncLog.LogDebug(string.Format("Ignored delete: Dest already deleted - {0}.",
                    item.Name));
                result.Op = ToDoOps.None;
                return result;
            }

            ulong manDestSize = 0;
            uint manDestModified = 0;

            Manifest.GetDone(result.PairID, result.DirectoryID,
                result.Name, ref manDestSize, ref manDestModified);

            PosixDateTime destModified = new PosixDateTime(dest.LastWriteTimeUTC);

            // A file has changed at the dest which was not synced to source - revert the delete, raise a conflict
            if (result.Recorded)
            {
                // A recorded write time of zero counts as a conflict even when size and time
                // match. With no usable history, deleting the dest could discard changes that were
                // never synced.
                if ((result.RecordedLastWriteTime != (uint)destModified) ||
                    (dest.Size != result.RecordedSize) ||
                    (0 == result.RecordedLastWriteTime))
                {
                    result.ConflictType = ConflictTypes.Copy;
                    SyncLog.LogDebug(string.Format("Conflicted delete: Dest changed since last synced - Dest name = {0}, dest size = {1}, dest modified = {2}, recorded name = {3}, recorded size = {4}, recorded modified = {5}.",
                        dest.FriendlyPath, dest.Size, destModified.PosixTime, result.Name, result.RecordedSize, result.RecordedLastWriteTime));
                }
            }

            // A file has changed at the dest which was not synced to source - revert the delete, raise a conflict
            if (result.ConflictType == ConflictTypes.None)
            {
                // A LastWriteTime of zero means the item carries no source snapshot, so this
                // second test is skipped. Otherwise, a dest that differs from that snapshot was
                // changed after the source was deleted, and the delete is turned back into a copy.
                if (result.LastWriteTime != 0)
                {
                    if ((result.LastWriteTime != (uint)destModified) ||
                        (dest.Size != result.Size))
                    {
                        result.ConflictType = ConflictTypes.Copy;
                        SyncLog.LogDebug(string.Format("Conflicted delete: Dest not synced before this deletion - Dest name = {0}, dest size = {1}, dest modified = {2}, source name = {3}, source size = {4}, source modified = {5}.",
                            dest.FriendlyPath, dest.Size, destModified.PosixTime, result.Name, result.Size, result.LastWriteTime));
                    }
                }
            }

            if (result.ConflictType != ConflictTypes.None)
            {
                // On conflict the delete becomes the copy op passed in, for example
                // DeleteRightToLeft becomes CopyLeftToRight. This restores the file instead of
                // deleting it. With no conflict, Op keeps the delete.
                result.Op = op;
            }

            return result;
        }

        private IToDoItem CheckRename(IFile dest, IFile source, IToDoItem item)
        {
            IToDoItem result = item;

            PosixDateTime sourceModified = new PosixDateTime(source.LastWriteTimeUTC);

            // This builds the old name's path in the dest file's own folder, using a backslash as
            // the separator.
            IFile destOld = dest.Session.Folder.File(
                dest.PathHelper.Combine(dest.Parent.TransportPath, result.OldName, '\\'));

            // Check if the file exists already at dest with the old file name
            if (destOld.Exists == true)
            {
                bool isConflict = false;
                PosixDateTime destOldModified = new PosixDateTime(destOld.LastWriteTimeUTC);

                ulong manDestOldSize = 0;
                uint manDestOldModified = 0;

                // Manifest history for the old name is used only if GetDone returns true. When it
                // returns false, only the comparison with the source below can flag a conflict.
                if (Manifest.GetDone(result.PairID, result.DirectoryID,
                    result.OldName, ref manDestOldSize, ref manDestOldModified) == true)
                {
                    if ((manDestOldModified != (uint)destOldModified) ||
                        (destOld.Size != manDestOldSize))
                    {
                        isConflict = true;

                        SyncLog.LogDebug(string.Format("Conflicted rename: Old dest changed since last synced - Old dest name = {0}, Old dest size = {1}, old dest modified = {2}, recorded name = {3}, recorded size = {4}, recorded modified = {5}.",
                            destOld.FriendlyPath, destOld.Size, destOldModified.PosixTime, result.OldName, manDestOldSize, manDestOldModified));
                    }
                }

                // Only check the other way if not already conflicted
                if ((isConflict == false) && (sourceModified != 0))
                {
                    if ((destOldModified != sourceModified) ||
                        (destOld.Size != source.Size))
                    {
                        isConflict = true;

                        SyncLog.LogDebug(string.Format("Conflicted rename: Old dest not synced before this rename - Old dest name = {0}, old dest size = {1}, old dest modified = {2},source name = {3}, source size = {4}, new source modified = {5}.",
                            destOld.FriendlyPath, destOld.Size, destOldModified.PosixTime, source.FriendlyPath, source.Size, sourceModified.PosixTime));
                    }
                }

                if (isConflict == true)
                {
                    result.ConflictType = ConflictTypes.Copy;
                    result.ResolutionType = ResolutionTypes.RenameDest;
                }
            }
            else
            {
                // If the old name is missing at dest, there is nothing to rename, so the item is
                // flagged so that it falls through to the copy checks below.
                result.ConflictType = ConflictTypes.Rename;
            }

            if (result.ConflictType == ConflictTypes.None)
            {
                // The new name already exists at dest. If it differs from the source, the
                // old-named copy is deleted further down and the existing file is treated as a
                // copy conflict.
                if (dest.Exists == true)
                {
                    PosixDateTime destModified = new PosixDateTime(dest.LastWriteTimeUTC);
                    if ((destModified != sourceModified) ||
                        (dest.Size != source.Size))
                    {
                        result.ConflictType = ConflictTypes.Copy;
                        result.ResolutionType = ResolutionTypes.RenameLeftDelete;
                        SyncLog.LogDebug(string.Format("Conflicted rename: Name exists at dest - Dest name = {0}, dest size = {1}, dest modified = {2}, source name = {3}, source size = {4}, source modified = {5}.",
                        dest.FriendlyPath, dest.Size, destModified.PosixTime, source.FriendlyPath, source.Size, sourceModified.PosixTime));
                    }
                }
            }

            if (result.ConflictType != ConflictTypes.None)
            {
                if (result.ResolutionType == ResolutionTypes.RenameLeftDelete)
                {
                    // The delete happens here, during conflict checking, not when the item runs.
                    // The deleted event is raised so that listeners see it.
                    destOld.Delete();
                    // NotifyEvents and ID are used without a null check whenever an old name is
                    // deleted.
                    NotifyEvents.RaiseFileDeletedEvent(ID, destOld.Name, destOld.FriendlyPath);

                    SyncLog.LogDebug(string.Format("Deleted old name: {0}",
                        destOld.FriendlyPath));
                }

                // Check for possible operations when in a rename conflict
                SyncLog.LogDebug(string.Format("Conflicted rename: Need to check for copy conflicts - source name = {0}, dest name = {1}, op = {2}",
                    source.FriendlyPath, dest.FriendlyPath, result.Op.ToString()));
                switch (result.Op)
                {
                    case ToDoOps.RenameRightToLeft:
                        // The pending rename becomes a copy toward the source side before
                        // CheckCopy runs. ConflictType is cleared so that CheckCopy's own
                        // recorded-history test decides whether the copy really conflicts.
                        // CheckCopy may still replace Op again.
                        result.Op = ToDoOps.CopyRightToLeft;
                        result.ConflictType = ConflictTypes.None;
                        // Both rename cases pass source and dest in the same order, and only the
                        // op tables differ. When dest is newer the op flips to copying the other
                        // way, and the matching rename op lands in ResolutionOp for
                        // CheckForConflict to act on. Swapping these four arguments would rename
                        // the wrong side or copy over the newer file.
                        result = CheckCopy(source, dest, ToDoOps.CopyRightToLeft, ToDoOps.CopyLeftToRight, ToDoOps.RenameLeftToRight, ToDoOps.RenameRightToLeft, result);
                        break;
                    case ToDoOps.RenameLeftToRight:
                        result.Op = ToDoOps.CopyLeftToRight;
                        result.ConflictType = ConflictTypes.None;
                        result = CheckCopy(source, dest, ToDoOps.CopyLeftToRight, ToDoOps.CopyRightToLeft, ToDoOps.RenameRightToLeft, ToDoOps.RenameLeftToRight, result);
                        break;
                }
            }

            return result;
        }

        public ResolutionInfo CheckForConflict(IFile leftFile, IFile rightFile, IToDoItem item)
        {
            ResolutionInfo resolutionInfo = new ResolutionInfo(leftFile, rightFile, item);

            // Conflict state is reset on every call, so leftover values from an earlier pass on
            // the same item cannot leak into this decision.
            item.ConflictType = ConflictTypes.None;
            item.ResolutionType = ResolutionTypes.NoRename;
            item.ResolutionOp = ToDoOps.None;

            switch (item.Op)
            {
                case ToDoOps.CopyLeftToRight:
                    resolutionInfo.NewToDoItem = CheckCopy(leftFile, rightFile, ToDoOps.CopyLeftToRight, ToDoOps.CopyRightToLeft, ToDoOps.RenameRightToLeft, ToDoOps.RenameLeftToRight, item);
                    break;
                case ToDoOps.CopyRightToLeft:
                    resolutionInfo.NewToDoItem = CheckCopy(rightFile, leftFile, ToDoOps.CopyRightToLeft, ToDoOps.CopyLeftToRight, ToDoOps.RenameLeftToRight, ToDoOps.RenameRightToLeft, item);
                    break;
                case ToDoOps.DeleteRightToLeft:
                    // The delete check takes the side being deleted from first. The fallback op
                    // copies toward the side that would have lost the file.
                    resolutionInfo.NewToDoItem = CheckDelete(leftFile, rightFile, ToDoOps.CopyLeftToRight, item);
                    break;
                case ToDoOps.DeleteLeftToRight:
                    resolutionInfo.NewToDoItem = CheckDelete(rightFile, leftFile, ToDoOps.CopyRightToLeft, item);
                    break;
                case ToDoOps.RenameRightToLeft:
                    resolutionInfo.NewToDoItem = CheckRename(leftFile, rightFile, item);
                    break;
                case ToDoOps.RenameLeftToRight:
                    resolutionInfo.NewToDoItem = CheckRename(rightFile, leftFile, item);
                    break;
                default:
                    break;
            }

            // ResolutionOp selects the file to rename. Warn ops instead resolve both sides' files
            // under OldName in their own parent folders.
            switch (resolutionInfo.NewToDoItem.ResolutionOp)
            {
                case ToDoOps.RenameLeftToRight:
                    resolutionInfo.Rename = leftFile;
                    break;
                case ToDoOps.RenameRightToLeft:
                    resolutionInfo.Rename = rightFile;
                    break;
                case ToDoOps.WarnLeftToRightOnDestinationDeleted:
                case ToDoOps.WarnRightToLeftOnDestinationDeleted:
                    // We know that the UI is uploading leftFile to rightFile (i.e from whichever
                    // side the UI is on to the side the UI has asked us to interact with)         
                    // The head of this method confirms the change events so we can trust that leftFile
                    // and rightFile are implicitly ordered (i.e. left is being altered - right isn't)
                    string leftFileName = leftFile.PathHelper.Combine(leftFile.Parent.TransportPath, resolutionInfo.NewToDoItem.OldName, '\\');
                    string rightFileName = rightFile.PathHelper.Combine(rightFile.Parent.TransportPath, resolutionInfo.NewToDoItem.OldName, '\\');
                    resolutionInfo.From = leftFile.Session.Folder.File(leftFileName);
                    resolutionInfo.To = rightFile.Session.Folder.File(rightFileName);
                    break;
            }

            SyncLog.LogDebug(resolutionInfo.ToString());
            return resolutionInfo;
        }
    }
}
