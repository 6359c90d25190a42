/*
 * Carries out to-do items between a left and a right folder. Transfer has a file overload and a
 * folder overload, each given the item. VerifyPaths checks both folders for an item, and
 * SetupTempPaths prepares temporary paths on both sides. Change scans leave out names that start
 * with TransferAgent.TempPrefix.
 */
using System;

using WDManifest;
using WDTransport.Functions;

namespace VelroTor.SyncOps.Sync
{
    public interface ITransferAgent
    {
        #region Properties

        String ID { set; }
        String FriendlyName { set; }
        IConflictResolver ConflictResolver { set; }
        INotifyEvents NotifyEvents { set; }
        IPropagate Propagate { set; }        
        ISyncLog SyncLog { set; }
        System.Threading.CancellationTokenSource TokenSource { get; set; }
        #endregion

        #region Functions

        void SetupTempPaths(IFolder left, IFolder right);
        void VerifyPaths(IFolder left, IFolder right, IToDoItem item);
        void Transfer(IFile leftFile, IFile rightFile, IToDoItem item);
        void Transfer(IFolder leftFolder, IFolder rightFolder, IToDoItem item);
        HostTypes GetHostType();
        
        #endregion
    }       
}
