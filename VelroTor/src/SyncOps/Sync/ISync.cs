/*
 * A sync over a set of folder pairs, each given as a tuple of two paths. Its transfer agent,
 * queue, journal cache and events are set through write-only properties. BeginSync takes the
 * pairs, and pairs can later be added or removed. TokenSource can also be read, and IsRunning
 * reports whether the sync is running.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;

using VelroTor.SyncService;
using VelroTor.Exceptions;

using WDLog;

using WDManifest;

using WDTransport.Factories;
using WDTransport.Functions;


namespace VelroTor.SyncOps.Sync
{
    public interface ISync
    {
        #region Properties

        String ID { set; }
        String FriendlyName { set; }
        ITransferAgent TransferAgent { set; }
        IPropagate Propagate { set; }
        IJournalCache JournalCache { set; }
        INotifyEvents NotifyEvents { set; }
        String ConfigPath { set; }
        CancellationTokenSource TokenSource { get; set; }
        #endregion

        #region Functions

        void CheckLanSecure();
        void AddSyncPair(Tuple<String, String> syncPair);
        void RemoveSyncPair(Tuple<String, String> syncPair);
        void BeginSync(IEnumerable<Tuple<String, String>> syncPairs);

        #endregion

        Boolean IsRunning { get; }
    }
}
