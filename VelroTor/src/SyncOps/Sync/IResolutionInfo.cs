/*
 * Holds settable From, To and Rename files, the earlier From and To files, and an old and a new
 * to-do item.
 */
using WDManifest;
using WDTransport.Functions;

namespace VelroTor.SyncOps.Sync
{
    public interface IResolutionInfo
    {
        #region Properties
        
        IFile From { get; set; }
        IFile To { get; set; }
        IFile Rename { get; set; }
        IFile OldFrom { get; set; }
        IFile OldTo { get; set; }
        IToDoItem OldToDoItem { get; set; }
        IToDoItem NewToDoItem { get; set; }

        #endregion
    }
}
