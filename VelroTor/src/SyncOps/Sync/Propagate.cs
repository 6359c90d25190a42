using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

using WDManifest;

namespace VelroTor.SyncOps.Sync
{
    /// <summary>
    /// The to-do queue of one sync, kept in the file manifest. The change watchers fill it, the
    /// transfer loop drains it; ItemsAvailable wakes the loop when it has asked for work.
    /// </summary>
    public class Propagate : IPropagate
    {
        #region Constants

        /// <summary>
        /// More deletes than this within DeleteThreshold hold the transfer loop until the span has
        /// passed, so a mass delete on one side does not empty the other at once.
        /// </summary>
        public const int MaxDeletes = 1000;

        #endregion

        #region Private Members

        private readonly Queue<DateTime> Deletes = new Queue<DateTime>();

        #endregion

        #region Constructors

        public Propagate()
        {
            ItemsAvailable = new AutoResetEvent(false);
            WantItemsAvailable = new ManualResetEvent(false);
            DeleteThreshold = TimeSpan.FromMinutes(1);
        }

        #endregion

        #region Properties

        public AutoResetEvent ItemsAvailable { get; private set; }
        public ManualResetEvent WantItemsAvailable { get; private set; }
        public String FriendlyName { protected get; set; }
        public INotifyEvents NotifyEvents { protected get; set; }
        public IFileManifest Manifest { get; set; }
        public ISyncLog SyncLog { protected get; set; }
        public TimeSpan DeleteThreshold { get; set; }

        /// <summary>
        /// Every queued item, errors included.
        /// </summary>
        public Int64 Pending
        {
            get
            {
                long actualCount, runningCount;
                ulong actualBytes, runningBytes;
                Manifest.GetToDoCounts(out actualCount, out runningCount, out actualBytes, out runningBytes);
                return actualCount;
            }
        }

        #endregion

        #region Directories and Cursors

        public Int64 GetDirectoryID(IEnumerable<String> tokens)
        {
            return Manifest.GetDirectoryID(tokens);
        }

        public String GetDirectory(Int64 id)
        {
            return Manifest.GetDirectory(id);
        }

        public void DelCursor(String path)
        {
            Manifest.DelCursor(path);
        }

        public void SetCursor(String path, String cursor, String filesHash, String foldersHash)
        {
            Manifest.SetCursor(path, cursor, filesHash, foldersHash);
        }

        #endregion

        #region Queue

        public void ItemNew(IToDoItem item, IToDoItem itemRef)
        {
            Queue(item, itemRef);
        }

        public void ItemChange(IToDoItem item, IToDoItem itemRef)
        {
            Queue(item, itemRef);
        }

        public void ItemDelete(IToDoItem item, IToDoItem itemRef)
        {
            Queue(item, itemRef);
        }

        /// <summary>
        /// The manifest hands out the highest-priority item that has no error; Recorded and its
        /// values say what the pair held after the item's name was last synced.
        /// </summary>
        public Boolean GetNextItem(out IToDoItem item, out Int64 x, out Int64 ofY)
        {
            item = null;
            x = 0;
            ofY = 0;
            long recordID;
            if (!Manifest.GetHighestPriorityToDo(out recordID) || !Manifest.GetToDo(recordID, out item))
            {
                return false;
            }
            SetRecorded(item);
            long actualCount, runningCount;
            ulong actualBytes, runningBytes;
            Manifest.GetToDoCounts(out actualCount, out runningCount, out actualBytes, out runningBytes);
            ofY = Math.Max(actualCount, runningCount);
            x = ofY - actualCount + 1;
            return true;
        }

        public void UpdateItem(IToDoItem item)
        {
            Manifest.SetToDo(item);
        }

        /// <summary>
        /// A file that was copied or renamed is recorded as done with the size and time both sides
        /// now hold.
        /// </summary>
        public void SetItemDone(IToDoItem item)
        {
            Manifest.SetToDoAsDone(item.RecordID);
            switch (item.Op)
            {
                case ToDoOps.CopyLeftToRight:
                case ToDoOps.CopyRightToLeft:
                case ToDoOps.RenameLeftItem:
                case ToDoOps.RenameRightItem:
                    if (!item.IsDirectory)
                    {
                        Manifest.SetDone(item.PairID, item.DirectoryID, item.Name, item.Size, item.LastWriteTime);
                    }
                    break;
                case ToDoOps.DeleteLeftItem:
                case ToDoOps.DeleteRightItem:
                    lock (Deletes)
                    {
                        Deletes.Enqueue(DateTime.UtcNow);
                    }
                    break;
                default:
                    break;
            }
        }

        public void RemoveItem(IToDoItem item)
        {
            Manifest.DeleteToDo(item.RecordID);
        }

        public void SetToDoError(IToDoItem item)
        {
            Manifest.SetToDoError(item.RecordID, item.ErrorID);
        }

        public void SetToDoTempInfo(IToDoItem item)
        {
            Manifest.SetToDoTempInfo(item);
        }

        public IEnumerable<IToDoItem> GetToDoErrors()
        {
            List<IToDoItem> items = new List<IToDoItem>();
            foreach (long recordID in Manifest.GetToDoErrors())
            {
                IToDoItem item;
                if (Manifest.GetToDo(recordID, out item))
                {
                    SetRecorded(item);
                    items.Add(item);
                }
            }
            return items;
        }

        /// <summary>
        /// True while more than MaxDeletes deletes were done within the span.
        /// </summary>
        public Boolean CheckDeleteThreshold(TimeSpan span)
        {
            lock (Deletes)
            {
                while (Deletes.Count > 0 && DateTime.UtcNow - Deletes.Peek() > span)
                {
                    Deletes.Dequeue();
                }
                return Deletes.Count > MaxDeletes;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// itemRef is the item already queued under the same name. The new item takes its place,
        /// except that a rename keeps its operation when the renamed file changes as well.
        /// </summary>
        private void Queue(IToDoItem item, IToDoItem itemRef)
        {
            try
            {
                if (itemRef != null && itemRef.RecordID != item.RecordID)
                {
                    if (IsRenameOf(itemRef, item))
                    {
                        itemRef.Size = item.Size;
                        itemRef.LastWriteTime = item.LastWriteTime;
                        item = itemRef;
                    }
                    else
                    {
                        Manifest.DeleteToDo(itemRef.RecordID);
                    }
                }
                Manifest.SetToDo(item);
                // The transfer loop is woken only when it has finished its last run; a running
                // loop takes the item from the queue by itself.
                if (WantItemsAvailable.WaitOne(0))
                {
                    WantItemsAvailable.Reset();
                    ItemsAvailable.Set();
                }
            }
            catch (Exception ex)
            {
                SyncLog.LogException(string.Format("Queue {0}", item), ex, MethodBase.GetCurrentMethod());
            }
        }

        private static bool IsRenameOf(IToDoItem rename, IToDoItem copy)
        {
            return (rename.Op == ToDoOps.RenameLeftItem && copy.Op == ToDoOps.CopyLeftToRight) ||
                (rename.Op == ToDoOps.RenameRightItem && copy.Op == ToDoOps.CopyRightToLeft);
        }

        private void SetRecorded(IToDoItem item)
        {
            ulong size = 0;
            uint modified = 0;
            item.Recorded = Manifest.GetDone(item.PairID, item.DirectoryID, item.Name, ref size, ref modified);
            item.RecordedSize = size;
            item.RecordedLastWriteTime = modified;
        }

        #endregion
    }
}
