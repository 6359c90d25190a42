namespace VelroTor.Restore
{
    using System;
    using System.Collections.Concurrent;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Threading.Tasks;

    using VelroTor.SyncInfo.Configuration;
    using VelroTor.SyncOps;
    using VelroTor.SyncService;

    /// <summary>
    /// The IRestore service: restores a saved version of a file or folder from the device to a
    /// local path in the background. Item1 is the version's transport path, Item2 the local
    /// path and Item3 the job's id; subscribers hear OnRestore progress, then OnRestoreComplete or
    /// OnRestoreFailed with that id.
    /// </summary>
    [ServiceBehavior(
    ConcurrencyMode = ConcurrencyMode.Reentrant,
    InstanceContextMode = InstanceContextMode.PerSession)]
    public class RestoreService : SubscriptionManager<IRestoreEvents>, IRestore
    {
        #region private vars
        private static readonly ConcurrentDictionary<Guid, IRestoreOps> Running = new ConcurrentDictionary<Guid, IRestoreOps>();
        #endregion

        #region IRestore Members
        public void Cancel(Guid guid)
        {
            IRestoreOps ops;
            if (Running.TryGetValue(guid, out ops))
            {
                ops.CancellationTokenSource.Cancel();
            }
        }

        public IAsyncResult BeginRestoreFile(Tuple<string, string, Guid?> fileFromTo, AsyncCallback callback, object state)
        {
            return Restore(fileFromTo, (ops, from, to) => ops.RestoreFile(VelroTorUserConfiguration.ConfigPath, from, to)).ToApm(callback, state);
        }

        public bool EndRestoreFile(IAsyncResult result)
        {
            return ((Task<bool>)result).Result;
        }

        public IAsyncResult BeginRestoreFolder(Tuple<string, string, Guid?> folderFromTo, AsyncCallback callback, object state)
        {
            return Restore(folderFromTo, (ops, from, to) => ops.RestoreFolder(VelroTorUserConfiguration.ConfigPath, from, to)).ToApm(callback, state);
        }

        public bool EndRestoreFolder(IAsyncResult result)
        {
            return ((Task<bool>)result).Result;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Runs a restore job; its outcome goes to the subscribers and as the result.
        /// </summary>
        private static Task<bool> Restore(Tuple<string, string, Guid?> fromTo, Action<IRestoreOps, string, string> restore)
        {
            RestoreOps ops = new RestoreOps(fromTo.Item3 ?? Guid.NewGuid());
            ops.FileCopyProgress = (fullpath, name, percent, guid) => FireEvent("OnRestore", fullpath, name, percent, guid);
            Running[ops.Guid] = ops;
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    restore(ops, fromTo.Item1, fromTo.Item2);
                    FireEvent("OnRestoreComplete", ops.Guid);
                    return true;
                }
                catch (Exception ex)
                {
                    SyncLog.LogError(fromTo.Item1, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
                    FireEvent("OnRestoreFailed", fromTo.Item1, System.IO.Path.GetFileName(fromTo.Item2), Marshal.GetHRForException(ex), ops.Guid);
                    return false;
                }
                finally
                {
                    IRestoreOps done;
                    Running.TryRemove(ops.Guid, out done);
                }
            });
        }
        #endregion
    }
}
