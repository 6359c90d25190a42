/*
 * Restores files and folders over WCF with the Begin/End async pattern, and each restore is known
 * by a Guid. Progress, completion and failure go back to the client on the IRestoreEvents
 * callback, tagged with that Guid. IRestoreOps carries a Guid, a cancellation source and a
 * FileCopyProgress delegate whose parameters match those of OnRestore.
 */
using System;
using System.ServiceModel;
using System.Threading;

using VelroTor.SyncService;

namespace VelroTor.Restore
{
    public delegate void FileCopyProgressDelegate<T1, T2, T3, T4>(String fullpath, String name, Int16 percent, Guid guid);

    public interface IRestoreOps
    {
        #region Properties

        Guid Guid { get; }
        CancellationTokenSource CancellationTokenSource { get; }
        FileCopyProgressDelegate<String, String, Int16, Guid> FileCopyProgress { get; set; }

        #endregion

        #region Functions

        void RestoreFile(String configPath, String source, String destination);
        void RestoreFolder(String configPath, String source, String destination);

        #endregion
    }

    [ServiceContract(Namespace = "http://www.vendor.example/velrotor/restore", SessionMode = SessionMode.Allowed, ProtectionLevel = System.Net.Security.ProtectionLevel.None, CallbackContract = typeof(IRestoreEvents))]
    public interface IRestore : ISubscriptionService
    {
        /// <summary>
        /// Without OperationContract this method is not a service operation, so clients of the
        /// contract cannot call it.
        /// </summary>
        void Cancel(Guid guid);

        /// <summary>
        /// Item1 and Item2 hold the two paths and Item3 an optional Guid. With AsyncPattern, WCF
        /// pairs this method with EndRestoreFile as one operation, which is why the End method
        /// needs no attribute.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginRestoreFile(Tuple<string, string, Guid?> fileFromTo, AsyncCallback callback, object state);
        Boolean EndRestoreFile(IAsyncResult result);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginRestoreFolder(Tuple<string, string, Guid?> folderFromTo, AsyncCallback callback, object state);
        Boolean EndRestoreFolder(IAsyncResult result);
    }

    [ServiceContract]
    public interface IRestoreEvents
    {
        [OperationContract(IsOneWay = true)]
        void OnRestore(String fullpath, String name, Int16 percent, Guid guid);

        [OperationContract(IsOneWay = true)]
        void OnRestoreComplete(Guid guid);

        [OperationContract(IsOneWay = true)]
        void OnRestoreFailed(String fullpath, String name, Int32 hresult, Guid guid);
    }
}
