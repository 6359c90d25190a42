/*
 * Checks a to-do item's left and right files for a conflict and returns a ResolutionInfo. The log,
 * manifest, queue, events and ID are passed in through write-only properties.
 */
using System;

using WDTransport.Functions;
using WDManifest;

namespace VelroTor.SyncOps.Sync
{
    public interface IConflictResolver
    {
        #region Properties

        ISyncLog SyncLog { set; }
        IFileManifest Manifest { set; }
        IPropagate Propagate { set; }
        INotifyEvents NotifyEvents { set; }
        String ID { set; }

        #endregion

        #region Functions

        ResolutionInfo CheckForConflict(IFile leftFile, IFile rightFile, IToDoItem toDoItem);

        #endregion
    }   
}
