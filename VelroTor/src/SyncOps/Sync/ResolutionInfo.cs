using System;

using WDManifest;
using WDTransport.Functions;

namespace VelroTor.SyncOps.Sync
{
    /// <summary>
    /// Outcome of ConflictResolver.CheckForConflict. From and To start as the left and right files,
    /// Rename is the file to be kept aside under a conflict name, and NewToDoItem is the work item
    /// the transfer runs.
    /// </summary>
    public class ResolutionInfo : IResolutionInfo
    {
        #region Properties

        public IFile From { get; set; }
        public IFile To { get; set; }
        public IFile Rename { get; set; }
        public IFile OldFrom { get; set; }
        public IFile OldTo { get; set; }
        public IToDoItem OldToDoItem { get; set; }
        public IToDoItem NewToDoItem { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The Old properties keep the files and a copy of the item as they were before the check;
        /// NewToDoItem is the item itself, which the resolver changes in place.
        /// </summary>
        public ResolutionInfo(IFile leftFile, IFile rightFile, IToDoItem item)
        {
            From = OldFrom = leftFile;
            To = OldTo = rightFile;
            OldToDoItem = new ToDoItem(item);
            NewToDoItem = item;
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return string.Format("Resolution: {0}, rename = {1}, was: {2}",
                NewToDoItem, Rename == null ? string.Empty : Rename.FriendlyPath, OldToDoItem);
        }

        #endregion
    }
}
