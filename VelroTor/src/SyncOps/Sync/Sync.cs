/*
 * Runs one two-sided sync job. It logs in a left and a right session for the first queued sync
 * pair, then registers thread-pool waits so that change monitoring, queued transfers, pair
 * additions and removals, status reports and a once-a-minute error retry all run as callbacks
 * until TokenSource is cancelled. Each side's FileSystemChanges monitor fills the Propagate to-do
 * queue, and OnBeginTransfer drains that queue through TransferItem, with failures sorted into
 * retries, dropped items, missing-folder notices or cancellation. Named mutexes stop callbacks of
 * one kind from overlapping, and a shared counter keeps one manifest transaction open while any
 * callback is active.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using VelroTorDataContracts.DeviceInfo;
using WDLog;
using WDSyncDataContracts;
using WDManifest;
using WDTransport;
using WDTransport.Extensions;
using WDTransport.Factories;
using WDTransport.Functions;
using IStorageInfo = WDTransport.Factories.IStorageInfo;

namespace VelroTor.SyncOps.Sync
{
    /// <summary>
    /// Implements both the sync job and its log sink. The ISyncLog half is handed to each
    /// FileSystemChanges as SyncLog and to each session's Log delegates, so monitor and transport
    /// messages go to this job's log file.
    /// </summary>
    public class Sync : ISync, ISyncLog
    {
        /// <summary>
        /// Shared by every instance in the process and keyed by ID. LoginSession adds an entry set
        /// to true when it first raises the logging event, and from then on BeginSyncAsync and
        /// LoginSession skip the initializing, logging and logged-in events for that ID.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> StartupMessageSent = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// Limit checked by VerifyNameLength against an item name and against each directory
        /// segment. A 200-character name passes and a 201-character name throws
        /// NameTooLongException, which HandleTransferException turns into a notification and a
        /// completed item.
        /// </summary>
        private const int MaxNameLength = 200;

        /// <summary>
        /// Guards AddSyncPairs and DelSyncPairs. Callers append under it, and the callbacks copy
        /// and clear the lists under it, so no pair is lost or handled twice between the copy and
        /// the clear.
        /// </summary>
        private readonly object SyncRoot = new object();
        private readonly List<Tuple<string, string>> AddSyncPairs = new List<Tuple<string, string>>();
        private readonly List<Tuple<string, string>> DelSyncPairs = new List<Tuple<string, string>>();
        /// <summary>
        /// Created signalled, so the wait that SetUpSync registers on it fires at once and
        /// processes every pair queued before sync began. That includes the pair BeginSyncAsync
        /// used for the login, because that pair is read but never removed.
        /// </summary>
        private readonly AutoResetEvent AddSyncPairEvent = new AutoResetEvent(true);
        /// <summary>
        /// Starts unsignalled, so OnDelSyncPair runs only after RemoveSyncPair has queued
        /// something.
        /// </summary>
        private readonly AutoResetEvent DelSyncPairEvent = new AutoResetEvent(false);
        /// <summary>
        /// A manual-reset event set by HandleException for an invalid user. It stays set after the
        /// registered callback fires, so the zero-timeout check in BeginSyncAsync right after
        /// Connect still sees it.
        /// </summary>
        private readonly ManualResetEvent AccessDeniedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Created signalled, so the first OnBeginTransfer pass retries the stored to-do errors.
        /// After that only the minute timer sets it, and OnBeginTransfer consumes it with
        /// WaitOne(0), so errors are retried at most once per signal.
        /// </summary>
        private readonly AutoResetEvent RetryErrorsEvent = new AutoResetEvent(true);
        /// <summary>
        /// Handles of the registered waits, kept so that CleanUpSync and OnAccessDenied can
        /// unregister them. Each one stays null until its wait has been registered.
        /// </summary>
        private RegisteredWaitHandle AccessDeniedWait;
        private RegisteredWaitHandle CheckIsUpToDateWait;
        private RegisteredWaitHandle ItemsAvailableWait;
        private RegisteredWaitHandle AddSyncPairWait;
        private RegisteredWaitHandle DelSyncPairWait;
        /// <summary>
        /// Set at the end of each transfer pass. Because it auto-resets, each Set wakes
        /// OnShowStatus once to report up-to-date or pending.
        /// </summary>
        private AutoResetEvent CheckIsUpToDateEvent { get; set; }
        private ChangeInfo Left = new ChangeInfo() { PropagateChangesEvent = new AutoResetEvent(false) };
        private ChangeInfo Right = new ChangeInfo() { PropagateChangesEvent = new AutoResetEvent(false) };
        /// <summary>
        /// Status reports are sent only while this value is 1. OnAccessDenied sets it to 0 so that
        /// OnShowStatus stops raising up-to-date or pending events after a denied login.
        /// </summary>
        private long shouldUpdateStatus = 1;
        /// <summary>
        /// The clear*Sent flags make sure each clear notification is sent once per matching raise.
        /// A clear sets its flag to true, and raising the matching error resets it to false.
        /// clearLoginFailedSent starts false, so the first successful setup sends one login-failed
        /// clear.
        /// </summary>
        protected bool clearLoginFailedSent;
        protected bool clearMinimumFWRequirementSent;
        protected bool clearDiskFullSent;
        /// <summary>
        /// Incremented by BeginSyncAsync before connecting and decremented in CleanUpSync's
        /// finally. It is read atomically by IsRunning.
        /// </summary>
        protected long _isRunning;
        /// <summary>
        /// Depth of nested callbacks sharing one manifest transaction. The first increment begins
        /// the transaction and the decrement that reaches zero commits it.
        /// </summary>
        protected long _transactionCount;

        /// <summary>
        /// Runs once before the first Sync is used, so the transport preference is set before this
        /// class creates any session.
        /// </summary>
        static Sync()
        {
            TransportProperties.PreferIJournal2 = true;
        }

        public Sync()
        {
            // Starts unsignalled, so the first status report waits until the first transfer pass
            // has finished.
            CheckIsUpToDateEvent = new AutoResetEvent(false);
        }

        #region Public Methods

        public bool IsRunning { get { return Interlocked.Read(ref _isRunning) != 0; } }
        /// <summary>
        /// Required by BeginSync. With non-word characters and underscores removed it becomes part
        /// of the mutex names. It is also the StartupMessageSent key and the job identifier in
        /// every notification.
        /// </summary>
        public string ID { protected get; set; }
        public string FriendlyName { protected get; set; }
        public VelroTorDevice SyncDevice { protected get; set; }
        public string ConfigPath { protected get; set; }
        public ITransferAgent TransferAgent { protected get; set; }
        public IPropagate Propagate { protected get; set; }
        public IJournalCache JournalCache { protected get; set; }
        public INotifyEvents NotifyEvents { protected get; set; }
        private Logger Logger { get; set; }
        /// <summary>
        /// Shared with TransferAgent, both monitors and the cloud sessions. Cancelling it ends the
        /// job: BeginSyncAsync's wait returns and CleanUpSync runs. BeginSync reads its Token, so
        /// it must be set first.
        /// </summary>
        public CancellationTokenSource TokenSource { get; set; }

        /// <summary>
        /// Copies the current global LAN-secure flag into each side's session when that session
        /// implements ISessionMyCloud, and leaves other sessions alone. The null checks make it
        /// callable before connecting or after cleanup.
        /// </summary>
        public void CheckLanSecure()
        {
            if (Left != null && Left.Session != null && Left.Session is ISessionMyCloud)
            {
                ISessionMyCloud mycloudSession = Left.Session as ISessionMyCloud;
                mycloudSession.useLanSecure = TransportProperties.UseLanSecure;
            }
            if (Right != null && Right.Session != null && Right.Session is ISessionMyCloud)
            {
                ISessionMyCloud mycloudSession = Right.Session as ISessionMyCloud;
                mycloudSession.useLanSecure = TransportProperties.UseLanSecure;
            }
        }

        /// <summary>
        /// Queues the pair under the lock and then signals OnAddSyncPair, which starts monitoring
        /// for it. Pairs added before BeginSync are waiting when the signalled event fires after
        /// setup.
        /// </summary>
        public void AddSyncPair(Tuple<string, string> syncPair)
        {
            lock (SyncRoot)
            {
                AddSyncPairs.Add(syncPair);
            }
            AddSyncPairEvent.Set();
        }

        /// <summary>
        /// Queues the pair under the lock and then signals OnDelSyncPair, which stops monitoring
        /// and deletes the pair from the manifest.
        /// </summary>
        public void RemoveSyncPair(Tuple<string, string> syncPair)
        {
            lock (SyncRoot)
            {
                DelSyncPairs.Add(syncPair);
            }
            DelSyncPairEvent.Set();
        }

        /// <summary>
        /// Starts the job on a long-running task tied to TokenSource; if the token is already
        /// cancelled, the task does not run. The mutex name is ID with every non-word character and
        /// underscore removed by the regex, so "Dev-01_A" becomes "Dev01A".
        /// </summary>
        public void BeginSync(IEnumerable<Tuple<string, string>> syncPairs)
        {
            if (string.IsNullOrEmpty(ID))
            {
                throw new InvalidOperationException("ID not set.");
            }
            Task.Factory.StartNew(() => BeginSyncAsync(Regex.Replace(ID, @"\W|_", "")), this.TokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Only the first thread to create the mutex for this ID runs the job. A second BeginSync
        /// for the same ID returns at once while createdNew is false. Order: initializing event,
        /// logger, connect, compatibility check, setup, then block until cancellation, and
        /// CleanUpSync always at the end.
        /// </summary>
        private void BeginSyncAsync(string mutexName)
        {
            bool createdNew;
            using (new NamedMutex(mutexName, out createdNew))
            {
                if (createdNew)
                {
                    // Sends the initializing event only if no login event has been recorded for
                    // this ID. A restart of the same ID in this process therefore stays silent.
                    bool send = true;
                    if (StartupMessageSent.ContainsKey(ID))
                    {
                        send = !StartupMessageSent[ID];
                    }
                    if (send)
                    {
                        NotifyEvents.RaiseIsInitializingEvent(ID, FriendlyName);
                    }
                    // The logger must exist before any Log* call, including the session log
                    // delegates wired up in CreateSession, so it is created here before Connect.
                    InitializeLogger();
                    Console.WriteLine("Sync thread starting: {0}, {1}", FriendlyName, ID);
                    Timer minuteTimer = null;
                    try
                    {
                        Interlocked.Increment(ref _isRunning);
                        Tuple<string, string> syncPair = null;
                        lock (SyncRoot)
                        {
                            // FirstOrDefault reads the first pair without removing it, so it stays
                            // queued and OnAddSyncPair later starts monitoring for it. With no
                            // pair queued, nothing is connected or registered and the thread goes
                            // straight to cleanup.
                            syncPair = AddSyncPairs.FirstOrDefault();
                        }
                        if (syncPair != null)
                        {
                            // Registered to run only once and with no timeout, before Connect. An
                            // invalid-user failure during login, which HandleException turns into
                            // AccessDeniedEvent.Set, then triggers OnAccessDenied on a pool
                            // thread.
                            AccessDeniedWait = ThreadPool.RegisterWaitForSingleObject(AccessDeniedEvent, OnAccessDenied, null, -1, true);
                            var ex = Connect(syncPair);
                            // A zero-timeout test. It is true only when the login failed with an
                            // invalid user; setup is then skipped and OnAccessDenied handles the
                            // failure.
                            if (AccessDeniedEvent.WaitOne(0))
                            {
                                LogMessage(string.Format("Access denied for {0}.", this.SyncDevice.Name), MethodBase.GetCurrentMethod());
                            }
                            else
                            {
                                // Any other login failure has already passed through
                                // HandleException. It is rethrown here so the catch below logs it
                                // and cleanup runs.
                                if (ex != null)
                                {
                                    throw ex;
                                }
                                // When the firmware is too old, setup is skipped. The thread still
                                // blocks below until cancellation, and only the access-denied wait
                                // is registered.
                                if (IsCompatible())
                                {
                                    ClearLoginNotifications();
                                    minuteTimer = SetUpSync(minuteTimer);
                                }
                            }
                            // The sync thread does no more work itself. It blocks here until
                            // something cancels the token: HandleException, OnAccessDenied's
                            // caller or an outside caller. Meanwhile all activity runs in pool
                            // callbacks.
                            TokenSource.Token.WaitHandle.WaitOne();
                        }
                    }
                    catch (Exception e)
                    {
                        LogException(e.Message, MethodBase.GetCurrentMethod());
                    }
                    finally
                    {
                        // Runs whether setup succeeded, failed or was skipped, so the waits,
                        // monitors, sessions and the running count are always released.
                        CleanUpSync(ref minuteTimer);
                    }
                }
            }
        }

        /// <summary>
        /// Creates both sessions and logs them in. Login failures go through HandleException, which
        /// may set AccessDeniedEvent or cancel the token, and are returned instead of thrown so the
        /// caller can test access-denied first. Failures in CreateSession itself are thrown
        /// directly.
        /// </summary>
        Exception Connect(Tuple<string, string> syncPair)
        {
            Exception returnExc = null;
            Left.Session = CreateSession(syncPair.Item1);
            Right.Session = CreateSession(syncPair.Item2);
            try
            {
                LoginSessions(Left.Session, Right.Session);
            }
            catch (Exception e)
            {
                HandleException(e);
                returnExc = e;
            }
            return returnExc;
        }

        /// <summary>
        /// Fills the device's minimum version from the controller by its discover type and its
        /// firmware version from the right session, then lets the device decide. On failure it
        /// raises the firmware event and resets the clear flag, so a later success sends one clear.
        /// </summary>
        private bool IsCompatible()
        {
            this.SyncDevice.MinVersion = SyncController.GetMinimumFirmwareVersion(this.SyncDevice.Type.LocalDiscoverType);
            this.SyncDevice.FWVersion = Right.Session.VersionInfo;
            bool isCompatible = this.SyncDevice.IsCompatible;
            if (!isCompatible)
            {
                NotifyEvents.RaiseMinimumFWEvent(this.SyncDevice.ID, SyncController.AppName, SyncController.ProductVersion, this.SyncDevice.MinVersion.ToString(), this.SyncDevice.Name);
                clearMinimumFWRequirementSent = false;
                string msg = string.Format("{0} needs to update FW to version {1}.", this.SyncDevice.Name, this.SyncDevice.MinVersion);
                LogMessage(msg, MethodBase.GetCurrentMethod());
            }
            return isCompatible;
        }

        /// <summary>
        /// Sends each clear at most once until the matching raise resets its flag. A run of
        /// successful restarts therefore does not repeat the clears.
        /// </summary>
        private void ClearLoginNotifications()
        {
            if (!clearMinimumFWRequirementSent)
            {
                NotifyEvents.ClearMinimumFWEvent(ID);
                clearMinimumFWRequirementSent = true;
            }
            if (!clearLoginFailedSent)
            {
                NotifyEvents.ClearLoginFailedEvent(ID, this.SyncDevice.User.UserName, FriendlyName);
                clearLoginFailedSent = true;
            }
        }

        /// <summary>
        /// Tears down in a fixed order: timer, token, registered waits, monitors, sessions, then
        /// the running count. Disposal errors are swallowed one by one, so one failing dispose does
        /// not stop the rest.
        /// </summary>
        private void CleanUpSync(ref Timer timer)
        {
            if (timer != null)
            {
                try { timer.Dispose(); }
                catch { }
                timer = null;
            }

            // Cancels before unregistering, so callbacks that test IsCancellationRequested stop
            // early and a thread blocked on the token's wait handle, such as OnAccessDenied, is
            // released.
            TokenSource.Cancel();

            // Unregister(null) stops further callbacks but does not wait for one that is already
            // running.
            if (AccessDeniedWait != null)
            {
                AccessDeniedWait.Unregister(null);
            }
            if (CheckIsUpToDateWait != null)
            {
                CheckIsUpToDateWait.Unregister(null);
            }
            if (ItemsAvailableWait != null)
            {
                ItemsAvailableWait.Unregister(null);
            }
            if (AddSyncPairWait != null)
            {
                AddSyncPairWait.Unregister(null);
            }
            if (DelSyncPairWait != null)
            {
                DelSyncPairWait.Unregister(null);
            }

            // Each monitor is disposed and then set to null, so code that later tests Changes for
            // null skips a side that is already gone.
            if (Left != null)
            {
                if (Left.PropagateChangesWait != null)
                {
                    Left.PropagateChangesWait.Unregister(null);
                }
                if (Left.Changes != null)
                {
                    try
                    {
                        Left.Changes.Dispose();
                    }
                    catch { }
                    finally
                    {
                        Left.Changes = null;
                    }
                }
            }
            if (Right != null)
            {
                if (Right.PropagateChangesWait != null)
                {
                    Right.PropagateChangesWait.Unregister(null);
                }
                if (Right.Changes != null)
                {
                    try
                    {
                        Right.Changes.Dispose();
                    }
                    catch { }
                    finally
                    {
                        Right.Changes = null;
                    }
                }
            }
            // Each session dispose has its own catch, so a failure on the left still lets the
            // right be disposed. The outer catch and finally guarantee the running count is
            // decremented.
            try
            {
                if (Left != null && Left.Session != null)
                {
                    try
                    {
                        Left.Session.Dispose();
                    }
                    catch { }
                }
                if (Right != null && Right.Session != null)
                {
                    try
                    {
                        Right.Session.Dispose();
                    }
                    catch { }
                }
            }
            catch (Exception e)
            {
                LogException(string.Empty, e, MethodBase.GetCurrentMethod());
            }
            finally
            {
                Interlocked.Decrement(ref _isRunning);
                LogMessage(string.Format("Sync thread terminated: {0}, {1}", FriendlyName, ID), MethodBase.GetCurrentMethod());
            }
            // Commits the manifest once more at shutdown, after every registered callback has been
            // unregistered.
            Propagate.Manifest.CommitTransaction();
        }

        /// <summary>
        /// Builds both change monitors and starts their periodic work, then registers every
        /// callback wait. It returns a new timer, ignoring the one passed in, so that
        /// BeginSyncAsync can hand it to CleanUpSync.
        /// </summary>
        private Timer SetUpSync(Timer minuteTimer)
        {
            Timer timer = minuteTimer;
            TransferAgent.TokenSource = TokenSource;
            Left.Changes = new FileSystemChanges(TransferAgent.GetHostType());
            // The op values tell each monitor which to-do operations to record for changes found
            // on its side. The right monitor gets the mirror-image set below.
            Left.Changes.CopyOp = ToDoOps.CopyLeftToRight;
            Left.Changes.DeleteOp = ToDoOps.DeleteLeftItem;
            Left.Changes.RenameOp = ToDoOps.RenameLeftItem;
            Left.Changes.ID = ID;
            Left.Changes.Session = Left.Session;
            Left.Changes.NotifyEvents = NotifyEvents;
            Left.Changes.TokenSource = TokenSource;
            Left.Changes.SyncLog = this;

            Right.Changes = new FileSystemChanges(TransferAgent.GetHostType());
            Propagate.Manifest.UpdateToDoCounts();
            Right.Changes.CopyOp = ToDoOps.CopyRightToLeft;
            Right.Changes.DeleteOp = ToDoOps.DeleteRightItem;
            Right.Changes.RenameOp = ToDoOps.RenameRightItem;
            Right.Changes.ID = ID;
            Right.Changes.Session = Right.Session;
            Right.Changes.NotifyEvents = NotifyEvents;
            Right.Changes.TokenSource = TokenSource;
            Right.Changes.SyncLog = this;

            // The timer only sets RetryErrorsEvent; the retry itself runs in the next
            // OnBeginTransfer pass.
            timer = new Timer((x) =>
            {
                RetryErrorsEvent.Set();
            });
            // The first tick lands on a minute boundary at least a minute away, and later ticks
            // follow every minute. At hh:mm:45, for example, the due time is 1 min + 15 s = 75 s,
            // so the first tick is at the start of the minute after next. At :00 the due time is 2
            // minutes.
            int currentSecond = DateTime.Now.Second % 60;
            timer.Change(new TimeSpan(0, 1, 60 - currentSecond), new TimeSpan(0, 1, 0));

            // If the side's folder is an IFolder2 with cursor support, its monitor runs through
            // the event-and-timeout callback. Otherwise the registration returns null and the
            // monitor is started directly with StartMonitoring.
            Left.PropagateChangesWait = RegisterPropagateChangesCallback(Left.PropagateChangesEvent, Left.Session != null ? Left.Session.Folder as IFolder2 : null, Left.Changes);
            if (Left.PropagateChangesWait == null)
            {
                Left.Changes.StartMonitoring(Left.Session);
            }
            Right.PropagateChangesWait = RegisterPropagateChangesCallback(Right.PropagateChangesEvent, Right.Session != null ? Right.Session.Folder as IFolder2 : null, Right.Changes);
            if (Right.PropagateChangesWait == null)
            {
                Right.Changes.StartMonitoring(Right.Session);
            }
            // No timeout and not once-only, so OnShowStatus runs after every transfer pass that
            // signals the event.
            CheckIsUpToDateWait = ThreadPool.RegisterWaitForSingleObject(CheckIsUpToDateEvent, OnShowStatus, null, -1, false);

            TimeSpan timeout = new TimeSpan(0, 0, 15);
            // With a 15-second timeout, OnBeginTransfer runs at least every 15 seconds even when
            // ItemsAvailable is not signalled, as well as every time Propagate signals it.
            ItemsAvailableWait = ThreadPool.RegisterWaitForSingleObject(Propagate.ItemsAvailable, OnBeginTransfer, null, timeout, false);
            AddSyncPairWait = ThreadPool.RegisterWaitForSingleObject(AddSyncPairEvent, OnAddSyncPair, null, -1, false);
            DelSyncPairWait = ThreadPool.RegisterWaitForSingleObject(DelSyncPairEvent, OnDelSyncPair, null, -1, false);

            // Signals once so that the first transfer pass starts right away instead of after the
            // 15-second timeout.
            Propagate.ItemsAvailable.Set();

            LogMessage(string.Format(" Set up sync for {0}.", FriendlyName));
            return timer;
        }

        /// <summary>
        /// Opens a session rooted at the abstract root of path, with its logging routed to this
        /// object. On success the caller owns the returned session; on failure it is disposed here
        /// and the exception propagates.
        /// </summary>
        private ISession CreateSession(string path)
        {
            ISession session = null;
            string basePath = null;
            // The temporary session exists only to compute the root for path, and the using block
            // disposes it.
            using (ISession tempSession = SessionFactory.GetSession(path, ConfigPath))
            {
                basePath = tempSession.PathHelper.GetAbstractPathRoot(path);
            }
            
            ISession returnVal = null;
            try
            {
                session = SessionFactory.GetSession(basePath, ConfigPath);

                // When the root session has no Folder, the full original path becomes its
                // BasePath.
                if(session.Folder == null)
                {
                    session.BasePath = path;
                }
                session.DataPath = ConfigPath;
                // These delegates call Logger, so InitializeLogger must already have run.
                session.Log.LogMessage = LogMessage;
                session.Log.LogError = LogException;
                session.Log.LogException = LogException;
                // Nulling session after moving it into returnVal hands ownership to the caller, so
                // the finally block disposes a session only when a step above has thrown.
                returnVal = session;
                session = null;
            }
            finally
            {
                if (session != null)
                {
                    try
                    {
                        session.Dispose();
                    }
                    catch { }
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Left logs in first. An exception from the left session leaves the right one not logged
        /// in.
        /// </summary>
        private void LoginSessions(ISession left, ISession right)
        {
            LoginSession(left);
            LoginSession(right);
        }

        /// <summary>
        /// Only ISessionAuthentication sessions log in. Others pass through untouched, as do all
        /// sessions once the token is cancelled. The first login for an ID raises logging and
        /// logged-in, and marks the ID before calling Login. The right session's call then sees
        /// send as false, so only one side reports.
        /// </summary>
        private void LoginSession(ISession session)
        {
            bool send = true;
            if (StartupMessageSent.ContainsKey(ID))
            {
                send = !StartupMessageSent[ID];
            }
            if (session is ISessionAuthentication)
            {
                if (session is ISessionMyCloud)
                {
                    ((ISessionMyCloud)session).CancelConnection = TokenSource.Token;
                }
                // Cloud sessions receive the token before this check, so a cancellation during
                // their connection can interrupt Login.
                if (!TokenSource.IsCancellationRequested)
                {
                    try
                    {
                        if (send)
                        {
                            NotifyEvents.RaiseLoggingEvent(ID, FriendlyName);
                            StartupMessageSent.GetOrAdd(ID, true);
                        }
                        ((ISessionAuthentication)session).Login();
                        if(send)
                        {
                            // Takes the session's own name for later events and messages. The log
                            // file name was fixed earlier, in InitializeLogger.
                            FriendlyName = session.FriendlyName;
                            NotifyEvents.RaiseLoggedInEvent(ID, FriendlyName);
                        }
                    }catch(Exception e)
                    { 
                        // HandleException may set AccessDeniedEvent or cancel the token. The
                        // exception is still rethrown so Connect and IsInvalidUser can see it.
                        HandleException(e);
                        throw e;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when folder is null, does not support cursors or throws
        /// NotImplementedException. SetUpSync takes null to mean it should use StartMonitoring
        /// instead. Otherwise the callback fires on the event or every minute, and keeps firing
        /// until unregistered.
        /// </summary>
        private RegisteredWaitHandle RegisterPropagateChangesCallback(WaitHandle handle, IFolder2 folder, IFileSystemChanges state)
        {
            RegisteredWaitHandle result = null;
            if (folder != null)
            {
                try
                {
                    if (folder.CursorSupported)
                    {
                        TimeSpan timeout = new TimeSpan(0, 1, 0);
                        result = ThreadPool.RegisterWaitForSingleObject(handle, OnPropagateChanges, state, timeout, false);
                    }
                }
                catch (NotImplementedException) { }
            }
            return result;
        }

        /// <summary>
        /// Takes a snapshot of the queued pairs and clears the queue under the lock, then queues
        /// OnPropagateChanges on the pool for each pair that needs a start. Exceptions go to
        /// HandleException, which may cancel the job.
        /// </summary>
        private void OnAddSyncPair(object state, bool timeOut)
        {
            try
            {
                IEnumerable<Tuple<string, string>> syncPairs = Enumerable.Empty<Tuple<string, string>>();
                lock (SyncRoot)
                {
                    syncPairs = AddSyncPairs.ToArray();
                    AddSyncPairs.Clear();
                }
                foreach (var pair in syncPairs)
                {
                    PropagateChangeInfo info = new PropagateChangeInfo()
                    {
                        SyncPair = new Tuple<string, string>(pair.Item1, pair.Item2),
                        LeftChanges = Left.Changes,
                        RightChanges = Right.Changes
                    };
                    // A pair is started when either side is not yet watching it, or when the left
                    // root folder is missing. So a re-added pair whose root has gone is started
                    // again.
                    if (!Left.Changes.IsWatching(info.SyncPair) ||
                        !Right.Changes.IsWatching(info.SyncPair) ||
                        info.LeftChanges.RootFolderMissing(info.SyncPair.Item1))
                    {
                        ThreadPool.QueueUserWorkItem(this.OnPropagateChanges, info);
                    }
                }
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        /// <summary>
        /// Snapshot-and-clear as in OnAddSyncPair. Each pair has its own try block, so a failure on
        /// one pair is logged and the rest are still removed.
        /// </summary>
        private void OnDelSyncPair(object state, bool timeOut)
        {
            try
            {
                IEnumerable<Tuple<string, string>> syncPairs = Enumerable.Empty<Tuple<string, string>>();
                lock (SyncRoot)
                {
                    syncPairs = DelSyncPairs.ToArray();
                    DelSyncPairs.Clear();
                }
                foreach (var pair in syncPairs)
                {
                    try
                    {
                        long pairID = -1;
                        // Only pairs found in the manifest are stopped and deleted. An unknown
                        // pair is logged, not thrown.
                        if (Propagate.Manifest.GetPairID(pair.Item1, pair.Item2, out pairID))
                        {
                            Left.Changes.EndMonitoring(pairID);
                            Right.Changes.EndMonitoring(pairID);
                            Propagate.Manifest.DeletePair(pair.Item1, pair.Item2);
                        }
                        else
                        {
                            LogException(string.Format("Sync pair not found {0} - {1}", ID, pair), MethodBase.GetCurrentMethod());
                        }
                    }
                    catch (Exception e2)
                    {
                        LogException(string.Format("Error deleting sync pair {0} - {1}", ID, pair), e2, MethodBase.GetCurrentMethod());
                    }
                }
            }
            catch (Exception e)
            {
                LogException(e, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Starts monitoring for one pair on a pool thread. The mutex name joins both paths with
        /// non-word characters and underscores removed, so ("C:\A", "B_1") gives
        /// "PropagateChangesCAB1", and a second start of the same pair that arrives while the first
        /// is still running is skipped.
        /// </summary>
        private void OnPropagateChanges(object state)
        {
            long pairID = -1;
            try
            {
                PropagateChangeInfo info = state as PropagateChangeInfo;
                string mutexName = string.Format("PropagateChanges{0}{1}", Regex.Replace(info.SyncPair.Item1, @"\W|_", ""), Regex.Replace(info.SyncPair.Item2, @"\W|_", ""));
                bool createdNew;
                using (new NamedMutex(mutexName, out createdNew))
                {
                    if (createdNew)
                    {
                        try
                        {
                            // Opens or joins the shared manifest transaction; the finally block
                            // below releases it even when monitoring fails.
                            IncrementTransactionCount("OnPropagateChanges(object state)");
                            // A side whose session has no Folder gets a new session for this
                            // pair's path, so that the Folder lookups below have a root to resolve
                            // against.
                            if (Left.Session.Folder == null)
                            {
                                Left.Session = CreateSession(info.SyncPair.Item1);
                            }
                            if (Right.Session.Folder == null)
                            {
                                Right.Session = CreateSession(info.SyncPair.Item2);
                            }

                            IFolder left = Left.Session.Folder.Folder(info.SyncPair.Item1);
                            IFolder right = Right.Session.Folder.Folder(info.SyncPair.Item2);
                            string fromPath = left.TransportPath;
                            string toPath = right.TransportPath;

                            // Pairs are keyed by transport path, so a pair that is added again
                            // reuses its existing ID.
                            if (!Propagate.Manifest.GetPairID(fromPath, toPath, out pairID))
                            {
                                pairID = Propagate.Manifest.AddPair(fromPath, toPath);
                            }
                            // The right side starts first, with compare set to true, and its
                            // exceptions reach the outer catch. The left side's start is wrapped
                            // so that two known failures become missing-folder notices instead.
                            BeginMonitoring(info.RightChanges, pairID, right, left, true);

                            try
                            {
                                BeginMonitoring(info.LeftChanges, pairID, left, right);
                            }
                            catch (ShareDeletedException se)
                            {
                                // A deleted share flags the right side as missing, while a missing
                                // directory flags the left side. Both are logged, and neither
                                // cancels the job.
                                NotifyMissing(ref Right, right.FullName);
                                LogException(string.Format("Share not found - {0}", se.Message), MethodBase.GetCurrentMethod());
                            }
                            catch (DirectoryNotFoundException de)
                            {
                                NotifyMissing(ref Left, left.FullName);
                                LogException(string.Format("Directory not found - {0}", de.Message), MethodBase.GetCurrentMethod());
                            }
                        }
                        finally
                        {
                            DecrementTransactionCount("OnPropagateChanges(object state)");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // pairID is still -1 if the failure came before the pair lookup.
                // HandlePropagateException then cannot test the pair for a missing share.
                LogException("OnPropagateChanges(object state)", e, MethodBase.GetCurrentMethod());
                HandlePropagateException(e, pairID);
            }
        }

        /// <summary>
        /// The per-monitor callback that runs on its event or its one-minute timeout. The mutex
        /// name comes from the monitor's UUID, so a tick that arrives while the previous run is
        /// still going is skipped.
        /// </summary>
        private void OnPropagateChanges(object state, bool timeOut)
        {
            try
            {
                IFileSystemChanges info = state as IFileSystemChanges;
                string mutexName = string.Format("OnPropagateChanges{0}", Regex.Replace(info.UUID, @"\W|_", ""));
                bool createdNew;
                using (new NamedMutex(mutexName, out createdNew))
                {
                    if (createdNew)
                    {
                        try
                        {
                            IncrementTransactionCount("OnPropagateChanges(object state, bool timeOut)");
                            PropagateChanges(info);
                        }
                        finally
                        {
                            DecrementTransactionCount("OnPropagateChanges(object state, bool timeOut)");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogException("OnPropagateChanges(object state, bool timeOut)", e, MethodBase.GetCurrentMethod());
                HandlePropagateException(e);
            }
        }

        /// <summary>
        /// Lets the monitor propagate its pending changes, with failures reported through
        /// HandlePropagateException. It then clears any missing flag for that side's root folder.
        /// </summary>
        private void PropagateChanges(IFileSystemChanges changes)
        {
            changes.PropagateChanges(TokenSource.Token, HandlePropagateException);
            ClearMissing(changes);
        }

        private bool BeginMonitoring(IFileSystemChanges changes, long pairID, IFolder from, IFolder to, bool compare = false)
        {
            string cursor = null;
            string filesHash = null;
            string foldersHash = null;
            // The saved cursor, files hash and folders hash for the source path are loaded from the
            // manifest, so monitoring resumes from where it stopped.
            Propagate.Manifest.GetCursor(from.TransportPath, ref cursor, ref filesHash, ref foldersHash);
            // JournalCache and Propagate are attached before BeginMonitoring, so the monitor has
            // them from the start. After propagation, the from folder's missing flag is cleared.
            // The method returns true in every case where it does not throw.
            changes.JournalCache = JournalCache;
            changes.Propagate = Propagate;
            changes.BeginMonitoring(pairID, from, to);
            changes.PropagateChanges(pairID, from, to, compare, cursor, filesHash, foldersHash, TokenSource.Token);
            ClearMissing(changes, from.FullName);
            return true;
        }

        /// <summary>
        /// Stops both monitors for the to-do's pair and deletes the pair from the manifest by its
        /// two full paths.
        /// </summary>
        private void EndMonitoring(IToDoItem itemToDo, string leftFullPath, string rightFullPath)
        {
            Left.Changes.EndMonitoring(itemToDo.PairID);
            Right.Changes.EndMonitoring(itemToDo.PairID);
            Propagate.Manifest.DeletePair(leftFullPath, rightFullPath);
        }

        /// <summary>
        /// Pipe names include the process's session ID, so each logon session talks to its own pipe
        /// server.
        /// </summary>
        private static string pipeName0 = "WDAppManagerMessagePipe-" + Process.GetCurrentProcess().SessionId + "-0";
        private static string pipeName1 = "WDAppManagerMessagePipe-" + Process.GetCurrentProcess().SessionId + "-1";
        private string serverIdString = "WDAppManagerPipeServer";
        /// <summary>
        /// The parameter arrays for SendAppManagerNotification. OnBeginTransfer sends the increment
        /// array once per pass that has work, and the decrement array in its finally block if the
        /// increment was sent.
        /// </summary>
        private string[] IncrementBusy = new string[] { "DALMEVIA App Manager", "IncrementBusy", "DALMEVIA Sync" };
        private string[] DecrementBusy = new string[] { "DALMEVIA App Manager", "DecrementBusy", "DALMEVIA Sync" };

        /// <summary>
        /// Message exchange: connect, read one string and compare it with serverIdString, then
        /// write the parameter count followed by each parameter. It returns true only when every
        /// write has been made. Every failure is logged, never thrown, and the client is always
        /// disposed.
        /// </summary>
        private bool SendAppManagerNotification(string[] parameters)
        {
            bool hasSentMessage = false;
            NamedPipeClientStream client = new NamedPipeClientStream(pipeName0);
            if (client == null)
            {
                client = new NamedPipeClientStream(pipeName1);
                if (client == null)
                {
                    LogException("Cannot open named pipe in App Manager");
                    return false;
                }
            }

            try
            {
                // A timeout of 0 fails at once when no server is listening. OnBeginTransfer then
                // tries again on its next item, because its busy flag is still false.
                client.Connect(0);
                
                var ss = new StreamString(client);
                if (ss.ReadString() == serverIdString)
                {
                    ss.WriteString(parameters.Length.ToString());
                    foreach (string item in parameters)
                    {
                        ss.WriteString(item);
                    }
                    hasSentMessage = true;
                    LogMessage("Successfully sent message to named pipe in App Manager.");
                }
                else
                {
                    LogException("App Manager named pipe could not be verified.");
                }
            }
            catch (System.TimeoutException)
            {
                LogException("Timed out trying to connect to named pipe in App Manager.");
            }
            catch (System.Exception ex)
            {
                LogException("Threw exception while trying to connect to named pipe in App Manager. " + ex.ToString());
            }
            finally
            {
                if (client != null)
                    client.Dispose();
            }

            return hasSentMessage;
        }

        /// <summary>
        /// One transfer pass. It drains the to-do queue, retries stored errors if the minute timer
        /// has fired, then triggers a status report. The per-ID mutex keeps passes from overlapping
        /// when the 15-second timeout fires while the previous pass is still running.
        /// </summary>
        private void OnBeginTransfer(object state, bool timeOut)
        {
            bool hasSentBusyMessage = false;
            string mutexName = string.Format("BeginTransfer{0}", Regex.Replace(ID, @"\W|_", ""));
            bool createdNew;
            using (new NamedMutex(mutexName, out createdNew))
            {
                if (createdNew)
                {
                    // A fresh TransferState for each pass, so the cached pair and directory paths
                    // and the verified-pair list start empty.
                    TransferState s = new TransferState();
                    s.verifiedPairPaths = new List<long>();

                    try
                    {
                        IncrementTransactionCount("OnBeginTransfer(object state, bool timeOut)");
                        s.lastPairID = -1;
                        s.lastDirID = -1;
                        s.lastDir = string.Empty;
                        s.left = null;
                        s.right = null;
                        long previousRecordID = -1;
                        IToDoItem itemToDo = null;
                        // Continues while the job is not cancelled, the delete threshold has not
                        // been reached and the queue returns an item. GetNextItem also fills the
                        // progress counters x and ofY.
                        while (!TokenSource.IsCancellationRequested && !Propagate.CheckDeleteThreshold(Propagate.DeleteThreshold) && (Propagate.GetNextItem(out itemToDo, out s.x, out s.ofY)))
                        {
                            // The busy increment is tried on every item until one attempt
                            // succeeds, and then it is not sent again in this pass.
                            if (!hasSentBusyMessage && SendAppManagerNotification(IncrementBusy))
                            {
                                hasSentBusyMessage = true;
                            }

                            // If the queue returns the same record straight after it was handled,
                            // the previous attempt left it queued. It is marked as an error
                            // instead of being transferred again, so the loop does not spin on it.
                            if(previousRecordID == itemToDo.RecordID)
                            {
                                itemToDo.CreateErrorID();
                                Propagate.SetToDoError(itemToDo);
                            }
                            else
                            {
                                NotifyEvents.RaiseFileCopyProgressEvent(ID, FriendlyName, itemToDo.Name, s.x, s.ofY);
                                TransferItem(itemToDo, ref s);
                                previousRecordID = itemToDo.RecordID;
                            }
                        }
                        // Runs only if the minute timer, or the initial signalled state, set the
                        // event. Progress is numbered 1..count over the stored errors; with three
                        // errors, the events report 1 of 3, 2 of 3, 3 of 3.
                        if (RetryErrorsEvent.WaitOne(0))
                        {
                            s.x = 1;
                            IEnumerable<IToDoItem> items = Propagate.GetToDoErrors();
                            s.ofY = items.Count();
                            foreach (var item in items)
                            {
                                if (!hasSentBusyMessage && SendAppManagerNotification(IncrementBusy))
                                {
                                    hasSentBusyMessage = true;
                                }

                                NotifyEvents.RaiseFileCopyProgressEvent(ID, FriendlyName, item.Name, s.x, s.ofY);
                                TransferItem(item, ref s);
                                s.x++;
                            }
                        }
                        // Wakes OnShowStatus once this pass has finished without an exception.
                        CheckIsUpToDateEvent.Set();
                    }
                    catch (Exception e)
                    {
                        // Uses the pass's last pair so that a missing share on that pair can be
                        // detected, rather than cancelling the whole job.
                        HandleException(e, s.lastPairID);
                    }
                    finally
                    {
                        if (hasSentBusyMessage)
                        {
                            SendAppManagerNotification(DecrementBusy);
                        }

                        // Runs whether the pass succeeded or failed: WantItemsAvailable is set and
                        // the transaction count is released.
                        Propagate.WantItemsAvailable.Set();
                        DecrementTransactionCount("OnBeginTransfer(object state, bool timeOut)");
                    }
                }
            }
        }

        /// <summary>
        /// The exception message carries the offending name or segment, which
        /// HandleTransferException passes on in the name-too-long event.
        /// </summary>
        internal class NameTooLongException : Exception
        {
            public NameTooLongException(string name) : base(name) { }
        }

        private void VerifyNameLength(string name)
        {
            if (name.Length > MaxNameLength)
            {
                throw new NameTooLongException(name);
            }
        }

        /// <summary>
        /// Carries out one to-do item between the two sessions. state is passed by ref, so the pair
        /// paths, directory path and verified pairs cached for one item carry over to the next item
        /// in the pass. Every exception goes to HandleTransferException.
        /// </summary>
        private void TransferItem(IToDoItem itemToDo, ref TransferState state)
        {
            if (itemToDo == null)
            {
                return;
            }
            string left = itemToDo.Name;
            string right = itemToDo.Name;
            IItem from = null;
            IItem to = null;
            try
            {
                bool createDir = false;
                // A change of pair resets the cached roots and forces the parent-path checks
                // below.
                if (itemToDo.PairID != state.lastPairID)
                {
                    state.left = null;
                    state.right = null;
                    createDir = true;
                    if (Propagate.Manifest.GetPair(itemToDo.PairID, ref state.left, ref state.right))
                    {
                        state.lastPairID = itemToDo.PairID;
                    }
                    else
                    {
                        // A to-do whose pair is no longer in the manifest cannot be placed, so it
                        // is dropped from the queue.
                        Propagate.RemoveItem(itemToDo);
                        return;
                    }
                }

                // The directory path is looked up again only when the directory changes, and a
                // change also forces the parent-path checks.
                if (itemToDo.DirectoryID != state.lastDirID)
                {
                    state.lastDir = Propagate.GetDirectory(itemToDo.DirectoryID);
                    state.lastDirID = itemToDo.DirectoryID;
                    createDir = true;
                }
                // For a directory item with DirectoryID -2, the pair's root paths themselves are
                // the item paths.
                if (itemToDo.IsDirectory && itemToDo.DirectoryID == -2)
                {
                    left = state.left;
                    right = state.right;
                }
                else
                {
                    // Builds each side's path from the pair root, the cached directory and the
                    // item name, joined with backslashes by that side's PathHelper. With an empty
                    // directory, the name goes directly under the root.
                    left = Left.Session.PathHelper.Combine(state.left, string.IsNullOrEmpty(state.lastDir) ? itemToDo.Name : Left.Session.PathHelper.Combine(state.lastDir, itemToDo.Name, '\\'), '\\');
                    right = Right.Session.PathHelper.Combine(state.right, string.IsNullOrEmpty(state.lastDir) ? itemToDo.Name : Right.Session.PathHelper.Combine(state.lastDir, itemToDo.Name, '\\'), '\\');
                }
                // Each directory segment, with slashes trimmed, is length-checked only when the
                // directory or pair has changed; the item name itself is checked for every item.
                if (createDir && !string.IsNullOrEmpty(state.lastDir))
                {
                    IEnumerable<string> tokens = Left.Session.PathHelper.Tokenize(state.lastDir);
                    foreach (var str in tokens)
                    {
                        VerifyNameLength(str.Trim(@"\/".ToCharArray()));
                    }
                }
                VerifyNameLength(itemToDo.Name);
                if (itemToDo.IsDirectory)
                {
                    from = Left.Session.Folder.Folder(left);
                    to = Right.Session.Folder.Folder(right);
                    IFolder leftFolder = from as IFolder;
                    IFolder rightFolder = to as IFolder;
                    // May turn a rename into a copy before the op is dispatched.
                    itemToDo = CheckToDoItem(leftFolder, rightFolder, itemToDo);
                    switch (itemToDo.Op)
                    {
                        // Directory copies only make sure the paths exist on both sides and then
                        // mark the item done. There is no content to transfer.
                        case ToDoOps.CopyLeftToRight:
                        case ToDoOps.CopyRightToLeft:
                            TransferAgent.VerifyPaths(leftFolder, rightFolder, itemToDo);
                            Propagate.SetItemDone(itemToDo);
                            break;
                        case ToDoOps.DeleteLeftItem:
                        case ToDoOps.DeleteRightItem:
                        case ToDoOps.RenameLeftItem:
                        case ToDoOps.RenameRightItem:
                            // A delete or rename of a pair's root directory resets the root
                            // instead of being carried out, and the item is marked done.
                            if (itemToDo.DirectoryID == -2)
                            {
                                ResetSyncRootFolder(itemToDo, leftFolder, rightFolder, left, right);
                                Propagate.SetItemDone(itemToDo);
                            }
                            else
                            {
                                TransferAgent.Transfer(leftFolder, rightFolder, itemToDo);
                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    from = Left.Session.Folder.File(left);
                    to = Right.Session.Folder.File(right);
                    IFile leftFile = from as IFile;
                    IFile rightFile = to as IFile;
                    itemToDo = CheckToDoItem(leftFile, rightFile, itemToDo);
                    // An item queued less than 1.5 seconds ago waits 1.5 seconds before it is
                    // transferred.
                    if (DateTime.UtcNow - itemToDo.PendingSince < TimeSpan.FromSeconds(1.5))
                    {
                        Thread.Sleep(1500);
                    }
                    // For files, parent paths are verified only on the first item of a new pair or
                    // directory in this pass (createDir), not for every file.
                    switch (itemToDo.Op)
                    {
                        case ToDoOps.CopyLeftToRight:
                        case ToDoOps.RenameRightItem:
                            {
                                if (createDir)
                                {
                                    TransferAgent.VerifyPaths(leftFile.Parent, rightFile.Parent, itemToDo);
                                }
                                break;
                            }
                        case ToDoOps.CopyRightToLeft:
                        case ToDoOps.RenameLeftItem:
                            {
                                if (createDir)
                                {
                                    TransferAgent.VerifyPaths(leftFile.Parent, rightFile.Parent, itemToDo);
                                }
                                break;
                            }
                        default:
                            break;

                    }
                    // verifiedPairPaths stays sorted. BinarySearch returns the bitwise complement
                    // of the insertion index when the ID is absent, so in [3, 7], searching for 5
                    // returns ~1, and the insert at index 1 gives [3, 5, 7]. Temp paths are
                    // therefore set up once per pair per pass.
                    int i = state.verifiedPairPaths.BinarySearch(itemToDo.PairID);
                    if (i < 0)
                    {
                        TransferAgent.SetupTempPaths(leftFile.Parent, rightFile.Parent);
                        state.verifiedPairPaths.Insert(~i, itemToDo.PairID);
                    }
                    TransferAgent.Transfer(leftFile, rightFile, itemToDo);

                    // After a successful file transfer, the disk-full notification is cleared
                    // once, until the next disk-full error resets the flag.
                    if (!clearDiskFullSent)
                    {
                        NotifyEvents.ClearDiskFullErrorEvent(this.SyncDevice.ID);
                        LogDebug(string.Format("Cleared disk full event for {0}", this.SyncDevice.ID));
                        clearDiskFullSent = true;
                    }
                }
                // A successful transfer shows that the watched folders on both sides exist, so
                // their missing flags are cleared.
                ClearMissing(Left.Changes, Left.Changes.WatchFolder(left));
                ClearMissing(Right.Changes, Right.Changes.WatchFolder(right));
                // An item that still carries an error ID after it has been handled raises one
                // file-error event with empty paths.
                if (itemToDo.ErrorID != 0)
                {
                    NotifyEvents.RaiseFileErrorEvent(itemToDo.ErrorID.ToString(), string.Empty, string.Empty, FriendlyName, null);
                }
            }
            catch (Exception e)
            {
                HandleTransferException(itemToDo, from, to, e);
            }
        }

        /// <summary>
        /// Turns a rename into a copy in the opposite direction when IsChanged finds that the other
        /// side cannot just be renamed. Other ops pass through unchanged. The same to-do object is
        /// changed and returned.
        /// </summary>
        private IToDoItem CheckToDoItem(IItem left, IItem right, IToDoItem itemToDo)
        {
            IToDoItem toDoItem = itemToDo;
            switch (itemToDo.Op)
            {
                case ToDoOps.RenameLeftItem:
                    if (IsChanged(right, toDoItem))
                    {
                        toDoItem.Op = ToDoOps.CopyLeftToRight;
                    }
                    break;
                case ToDoOps.RenameRightItem:
                    if (IsChanged(left, toDoItem))
                    {
                        toDoItem.Op = ToDoOps.CopyRightToLeft;
                    }
                    break;
                default:
                    break;
            }
            return toDoItem;
        }

        /// <summary>
        /// A rename counts as a change when the old name is empty or starts with "~", or when no
        /// item with the old name exists beside the target on the other side. Either way, renaming
        /// would not produce the right content.
        /// </summary>
        private bool IsChanged(IItem to, IToDoItem itemToDo)
        {
            bool changed = false;
            if (String.IsNullOrEmpty(itemToDo.OldName) || itemToDo.OldName.StartsWith("~"))
            {
                changed = true; // old file was a temp file
                LogDebug(string.Format("Old item '{0}' is a temp. Treat rename as a changed item.", itemToDo.OldName));
            }

            IItem oldItem = null;
            if (to is IFile)
            {
                IFile oldFile = to.Session.Folder.File(to.PathHelper.Combine(to.Parent.TransportPath, itemToDo.OldName, '\\'));
                oldItem = oldFile;
            }
            else
            {
                IFolder oldFolder = to.Session.Folder.Folder(to.PathHelper.Combine(to.Parent.TransportPath, itemToDo.OldName, '\\'));
                oldItem = oldFolder;
            }
            if (!oldItem.Exists)
            {
                changed = true;
                LogDebug(string.Format("Old item '{0}' does not exist. Treat rename as a changed item.", oldItem.Name));
            }
            return changed;
        }

        /// <summary>
        /// Runs only when one of the pair's root folders is missing. It drops the pair's pending
        /// deletes, ends monitoring and deletes the pair, and raises the root-missing event.
        /// Non-cloud roots are re-initialised, and the paths are then verified in both directions
        /// by switching the op between the two VerifyPaths calls.
        /// </summary>
        private void ResetSyncRootFolder(IToDoItem itemToDo, IFolder leftFolder, IFolder rightFolder, string leftFullPath, string rightFullPath)
        {
            if (!leftFolder.Exists || !rightFolder.Exists)
            {
                Propagate.Manifest.ClearPendingItemDeletes(itemToDo);
                EndMonitoring(itemToDo, leftFullPath, rightFullPath);
                NotifyEvents.RaiseRootFolderMissingEvent(itemToDo.PairID.ToString(), leftFolder.Name, rightFolder.Name, leftFolder.FriendlyPath, rightFolder.FriendlyPath);
                if (!(leftFolder.Session is ISessionMyCloud))
                {
                    SyncController.Instance.InitFolder(this.SyncDevice, leftFolder.FriendlyPath);
                }
                if (!(rightFolder.Session is ISessionMyCloud))
                {
                    SyncController.Instance.InitFolder(this.SyncDevice, rightFolder.FriendlyPath);
                }
                itemToDo.Op = ToDoOps.CopyLeftToRight;
                TransferAgent.VerifyPaths(leftFolder, rightFolder, itemToDo);
                itemToDo.Op = ToDoOps.CopyRightToLeft;
                TransferAgent.VerifyPaths(leftFolder, rightFolder, itemToDo);
            }
        }

        /// <summary>
        /// Reports status after a transfer pass unless the job is cancelled or status reports are
        /// off. It raises up-to-date only when nothing is pending and neither side has a folder
        /// flagged missing. Missing folders with nothing pending give no event.
        /// </summary>
        private void OnShowStatus(object state, bool timeOut)
        {
            if (!TokenSource.IsCancellationRequested)
            {
                if (Interlocked.CompareExchange(ref shouldUpdateStatus, 1, 1) == 1)
                {
                    bool missing = Left.ClearMissingList.Any(x => x.Value != null && x.Value.Value)
                        || Right.ClearMissingList.Any(x => x.Value != null && x.Value.Value);
                    var pending = Propagate.Pending;
                    if (pending == 0)
                    {
                        if (!missing)
                        {
                            NotifyEvents.RaiseUpToDateEvent(ID, FriendlyName);
                        }
                    }
                    else
                        NotifyEvents.RaisePendingEvent(ID, FriendlyName, pending);
                }
            }
        }

        /// <summary>
        /// Logs in both sessions again. It returns true only if the failure maps to
        /// InvalidUserException; success and any other failure return false.
        /// </summary>
        private bool IsInvalidUser()
        {
            bool isInvalidUser = false;
            try
            {
                LoginSessions(Left.Session, Right.Session);
            }
            catch(Exception e)
            {
                System.Exception ex = e.ToTransportException();
                isInvalidUser = ex is InvalidUserException;
            }
            return isInvalidUser;
        }

        /// <summary>
        /// Runs once, when AccessDeniedEvent is first set. If a fresh login confirms an invalid
        /// user, it stops status reports, unregisters every wait and disposes both monitors. It
        /// then raises login-failed and blocks this pool thread until the token is cancelled. If
        /// the login succeeds or fails some other way, nothing changes.
        /// </summary>
        private void OnAccessDenied(object state, bool timeOut)
        {
            if (IsInvalidUser())
            {
                Interlocked.Exchange(ref shouldUpdateStatus, 0);
                string msg = string.Format("Access is denied - unable to sync {0}, {1}", FriendlyName, ID);
                LogException(msg);

                if (Left.PropagateChangesWait != null)
                {
                    Left.PropagateChangesWait.Unregister(null);
                }
                if (Right.PropagateChangesWait != null)
                {
                    Right.PropagateChangesWait.Unregister(null);
                }
                if (AccessDeniedWait != null)
                {
                    AccessDeniedWait.Unregister(null);
                }
                if (CheckIsUpToDateWait != null)
                {
                    CheckIsUpToDateWait.Unregister(null);
                }
                if (ItemsAvailableWait != null)
                {
                    ItemsAvailableWait.Unregister(null);
                }
                if (AddSyncPairWait != null)
                {
                    AddSyncPairWait.Unregister(null);
                }
                if (DelSyncPairWait != null)
                {
                    DelSyncPairWait.Unregister(null);
                }

                // The handles are set to null so that CleanUpSync does not unregister them a
                // second time.
                Left.PropagateChangesWait = null;
                Right.PropagateChangesWait = null;
                AccessDeniedWait = null;
                CheckIsUpToDateWait = null;
                ItemsAvailableWait = null;
                AddSyncPairWait = null;
                DelSyncPairWait = null;

                if (Left.Changes != null)
                {
                    try
                    {
                        Left.Changes.Dispose();
                    }
                    catch { }
                    finally
                    {
                        Left.Changes = null;
                    }
                }
                if (Right.Changes != null)
                {
                    try
                    {
                        Right.Changes.Dispose();
                    }
                    catch { }
                    finally
                    {
                        Right.Changes = null;
                    }
                }
                Thread.Sleep(2000);
                NotifyEvents.RaiseLoginFailedEvent(ID, this.SyncDevice.User.UserName, FriendlyName);
                // Resetting the flag lets the next successful setup send one login-failed clear.
                clearLoginFailedSent = false;
                TokenSource.Token.WaitHandle.WaitOne();
            }
        }

        /// <summary>
        /// Sorts a failure by its transport exception type. An invalid user triggers the
        /// access-denied path. A server error only notifies. Offline, a missing device and any
        /// other error that is not a missing share cancel the job. A missing share on pairID only
        /// ends that pair. If the handling itself throws, the job is cancelled.
        /// </summary>
        protected void HandleException(System.Exception ex, long pairID = -1)
        {
            if (ex == null)
            {
                return;
            }
            try
            {
                System.Exception e = ex.ToTransportException();
                if (e == null)
                {
                    e = ex;
                }
                if (e is InvalidUserException)
                {
                    AccessDeniedEvent.Set();
                }
                else if (e is InternalServerErrorException)
                {
                    NotifyEvents.RaiseInternalServerErrorEvent(ID, FriendlyName);
                    LogException(e.Message, MethodBase.GetCurrentMethod());
                }
                else if (e is OfflineException)
                {
                    NotifyEvents.RaiseOfflineEvent(ID);
                    LogException(ex.Message, MethodBase.GetCurrentMethod());
                    TokenSource.Cancel();
                }
                else if (DeviceMissing(e))
                {
                    TokenSource.Cancel();
                }
                else if (!ShareMissing(e, pairID))
                {
                    LogException(e.Message, MethodBase.GetCurrentMethod());
                    TokenSource.Cancel();
                }
            }
            catch (Exception ee)
            {
                LogException(ee.Message, MethodBase.GetCurrentMethod());
                TokenSource.Cancel();
            }
        }

        /// <summary>
        /// Connectivity and credential failures during propagation lead to a new login attempt,
        /// whose own failure is only logged, so the job keeps running. Every other failure goes to
        /// HandleException.
        /// </summary>
        protected void HandlePropagateException(System.Exception ex, long pairID = -1)
        {
            if (ex == null)
            {
                return;
            }
            System.Exception e = ex.ToTransportException();
            if (e == null)
            {
                e = ex;
            }
            if (e is OfflineException || e is ConnectionException || e is DeviceNotFoundException || e is InvalidUserException)
            {
                try
                {
                    LoginSessions(Left.Session, Right.Session);
                }
                catch (Exception ee)
                {
                    LogException(ee.Message, MethodBase.GetCurrentMethod());
                }
            }
            else
            {
                HandleException(e, pairID);
            }
        }

        /// <summary>
        /// Decides what happens to a to-do after a failed transfer. Names that are too long are
        /// marked done. Missing shares and connectivity errors are left quiet for the next pass.
        /// Not-found goes to HandleItemNotFound. Other errors record an error ID for the minute
        /// retry and may raise disk-full or file-error events.
        /// </summary>
        protected void HandleTransferException(IToDoItem itemToDo, IItem leftItem, IItem rightItem, System.Exception ex)
        {
            if (itemToDo == null)
            {
                return;
            }
            else if (ex is NameTooLongException)
            {
                Propagate.SetItemDone(itemToDo);
                NotifyEvents.RaiseNameTooLongEvent(this.SyncDevice.ID, ex.Message, MaxNameLength);
                LogDebug(string.Format("File name > {0} chars - {1}.", MaxNameLength, ex.Message));
                return;
            }

            IItem destination;
            // The destination is the side the op writes to: right for a left-to-right copy and for
            // right-side deletes and renames, left for the mirror cases.
            switch (itemToDo.Op)
            {
                case ToDoOps.CopyLeftToRight:
                case ToDoOps.DeleteRightItem:
                case ToDoOps.RenameRightItem:
                    destination = rightItem;
                    break;
                case ToDoOps.CopyRightToLeft:
                case ToDoOps.DeleteLeftItem:
                case ToDoOps.RenameLeftItem:
                    destination = leftItem;
                    break;
                default:
                    destination = rightItem;
                    break;
            }
            if (destination == null)
            {
                return;
            }

            System.Exception e = ex.ToTransportException();
            if (ShareMissing(e, itemToDo.PairID))
            {
                LogDebug(string.Format("Share missing: {0}.", destination.Root.FriendlyPath), MethodBase.GetCurrentMethod());
                return;
            }
            else if (e is OfflineException || e is ConnectionException || e is DeviceNotFoundException || e is InvalidUserException)
            {
                // A failure in this new login propagates out of TransferItem to OnBeginTransfer,
                // whose HandleException may cancel the job.
                LoginSessions(Left.Session, Right.Session);
                // don't log errors
                return;
            }
            LogException(e, MethodBase.GetCurrentMethod());
            if (e is NotFoundException)
            {
                HandleItemNotFound(leftItem, rightItem, itemToDo, e);
            }
            else
            {
                SocketException se = e as SocketException;
                if (se != null)
                {
                    if (se.SocketErrorCode == SocketError.NoBufferSpaceAvailable)
                    {
                        // Lowers the controller's buffer size by 4 with a floor of 4: 12 becomes
                        // 8, and 4 stays 4 because Max(4, 0) is 4. Any other socket error is
                        // rethrown to the pass.
                        SyncController.BufferSize = Math.Max(4u, SyncController.BufferSize - 4u);
                        LogException(string.Format("Reset buffer size to {0}MB", SyncController.BufferSize), MethodBase.GetCurrentMethod());
                    }
                    else
                    {
                        throw se;
                    }
                }

                // Stores the item as an error so that the minute-timer retry in OnBeginTransfer
                // picks it up again.
                itemToDo.CreateErrorID();
                Propagate.SetToDoError(itemToDo);
                // The destination counts as full on a DeviceFullException, or when its storage
                // reports capacity but no free space.
                if (DeviceFull(destination, e))
                {
                    string friendlyPath = destination.PathHelper.GetFriendlyPath(destination.Root.TransportPath);
                    LogException(string.Format("{0} is full", friendlyPath), MethodBase.GetCurrentMethod());
                    NotifyEvents.RaiseDiskFullErrorEvent(this.SyncDevice.ID, friendlyPath);
                    clearDiskFullSent = false;
                }
                else
                {
                    LogDebug(string.Format("Left: {0}, Right: {1}, Old: {2} - {3}", leftItem.FriendlyPath, rightItem.FriendlyPath, itemToDo.OldName, itemToDo.Op));
                    // A file error is shown only for items pending for more than a minute. Brief
                    // failures are retried without notice.
                    if (DateTime.UtcNow.Subtract(itemToDo.PendingSince) > new TimeSpan(0, 1, 0))
                    {
                        NotifyEvents.RaiseFileErrorEvent(itemToDo.ErrorID.ToString(), leftItem.FriendlyPath, rightItem.FriendlyPath, FriendlyName, e);
                    }
                }
            }
        }

        /// <summary>
        /// itemX is the source and itemY the destination; for renames both are the items under the
        /// old name. A source that no longer exists is dropped from the queue. A missing
        /// destination root is thrown as DeviceNotFoundException through TransferItem to the pass,
        /// and from there to HandleException. Otherwise an error is recorded. A missing source root
        /// flags the left side and drops the item.
        /// </summary>
        private void HandleItemNotFound(IItem leftItem, IItem rightItem, IToDoItem itemToDo, System.Exception ex)
        {
            IItem itemX = null;
            IItem itemY = null;
            switch (itemToDo.Op)
            {
                case ToDoOps.CopyLeftToRight:
                case ToDoOps.DeleteRightItem:
                    itemX = leftItem;
                    itemY = rightItem;
                    break;
                case ToDoOps.CopyRightToLeft:
                case ToDoOps.DeleteLeftItem:
                    itemX = rightItem;
                    itemY = leftItem;
                    break;
                case ToDoOps.RenameRightItem:
                    {
                        string oldPathLeft = leftItem.PathHelper.Combine(leftItem.Parent.TransportPath, itemToDo.OldName, '\\');
                        string oldPathRight = rightItem.PathHelper.Combine(rightItem.Parent.TransportPath, itemToDo.OldName, '\\');
                        if (itemToDo.IsDirectory)
                        {
                            IFolder oldDirLeft = leftItem.Session.Folder.Folder(oldPathLeft);
                            IFolder oldDirRight = rightItem.Session.Folder.Folder(oldPathRight);
                            itemX = oldDirLeft;
                            itemY = oldDirRight;
                        }
                        else
                        {
                            IFile oldFileLeft = leftItem.Session.Folder.File(oldPathLeft);
                            IFile oldFileRight = rightItem.Session.Folder.File(oldPathRight);
                            itemX = oldFileLeft;
                            itemY = oldFileRight;
                        }
                        break;
                    }
                case ToDoOps.RenameLeftItem:
                    {
                        string oldPathLeft = leftItem.PathHelper.Combine(leftItem.Parent.TransportPath, itemToDo.OldName, '\\');
                        string oldPathRight = rightItem.PathHelper.Combine(rightItem.Parent.TransportPath, itemToDo.OldName, '\\');
                        if (itemToDo.IsDirectory)
                        {
                            IFolder oldDirLeft = leftItem.Session.Folder.Folder(oldPathLeft);
                            IFolder oldDirRight = rightItem.Session.Folder.Folder(oldPathRight);
                            itemX = oldDirRight;
                            itemY = oldDirLeft;
                        }
                        else
                        {
                            IFile oldFileLeft = leftItem.Session.Folder.File(oldPathLeft);
                            IFile oldFileRight = rightItem.Session.Folder.File(oldPathRight);
                            itemX = oldFileRight;
                            itemY = oldFileLeft;
                        }
                        break;
                    }
            }
            if (itemX != null)
            {
                LogDebug(string.Format("Left: {0}, Right: {1}, Old: {2} - {3}", leftItem.FriendlyPath, rightItem.FriendlyPath, itemToDo.OldName, itemToDo.Op));
                LogDebug(string.Format("{0} - Not found - {1}.", itemX.FriendlyPath, ex.Message), MethodBase.GetCurrentMethod());
                if (itemX.Root.Exists)
                {
                    if (!itemX.Exists)
                    {
                        Propagate.RemoveItem(itemToDo);
                        return;
                    }
                    else if (!itemY.Root.Exists)
                    {
                        throw new DeviceNotFoundException(new Exception(itemY.Root.FriendlyPath, ex));
                    }
                    itemToDo.CreateErrorID();
                    Propagate.SetToDoError(itemToDo);
                    NotifyEvents.RaiseFileErrorEvent(itemToDo.ErrorID.ToString(), itemX.FriendlyPath, itemY.FriendlyPath, FriendlyName, ex);
                }
                else
                {
                    NotifyMissing(ref Left, itemX.Root.FriendlyPath);
                    LogException(string.Format("Directory not found - {0}", ex.Message), MethodBase.GetCurrentMethod());
                    Propagate.RemoveItem(itemToDo);
                }
            }
        }

        /// <summary>
        /// Treats connection failures, a device that is not found and a reset socket as a missing
        /// device, and raises the event. The event uses the message as the name when it starts with
        /// the left session's friendly name, and this job's FriendlyName otherwise.
        /// </summary>
        private bool DeviceMissing(System.Exception e)
        {
            bool missing = e is ConnectionException || e is DeviceNotFoundException;
            if (!missing)
            {
                SocketException se = e as SocketException;
                if (se != null && se.SocketErrorCode == SocketError.ConnectionReset)
                {
                    missing = true;
                }
            }
            if (missing)
            {
                string name = Left != null && Left.Session != null && e.Message.StartsWith(Left.Session.FriendlyName) ? e.Message : FriendlyName;
                NotifyEvents.RaiseDeviceMissingEvent(ID, name);
                LogException(string.Format("{0} is missing.", name), MethodBase.GetCurrentMethod());
            }
            return missing;
        }

        /// <summary>
        /// Any failure while reading storage info is swallowed, and the destination then does not
        /// count as full.
        /// </summary>
        private bool DeviceFull(IItem destination, System.Exception e = null)
        {
            bool full = false;
            if (e != null && e is DeviceFullException)
            {
                full = true;
            }
            else if (destination != null && destination.Session != null)
            {
                try
                {
                    IStorageInfo storageInfo = destination.Session.StorageInfo;
                    if (storageInfo.TotalCapacity > 0 && storageInfo.FreeCapacity == 0)
                    {
                        full = true;
                    }
                }
                catch { }
            }
            return full;
        }

        /// <summary>
        /// Tests only the pair's destination path on the right side. When that share is missing,
        /// monitoring for the pair ends and the pair is deleted from the manifest. With pairID -1,
        /// or with a pair not found in the manifest, it returns false.
        /// </summary>
        private bool ShareMissing(System.Exception e, long pairID)
        {
            bool found = false;
            if (pairID != -1)
            {
                string fromPath = string.Empty;
                string toPath = string.Empty;
                if (Propagate.Manifest.GetPair(pairID, ref fromPath, ref toPath))
                {
                    found = ShareMissing(ref Right, toPath);
                    if (found)
                    {
                        IToDoItem itemToDo = new ToDoItem() { PairID = pairID };
                        EndMonitoring(itemToDo, fromPath, toPath);
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Applies only to cloud-share sessions with a live folder and monitor. Other sessions, a
        /// null part or an empty path return false. A missing share is flagged on that side, and
        /// errors are logged at debug level and count as not missing.
        /// </summary>
        private bool ShareMissing(ref ChangeInfo info, string path)
        {
            bool found = false;
            try
            {
                if (info == null || info.Session == null || info.Session.Folder == null || info.Changes == null || string.IsNullOrEmpty(path))
                {
                    return false;
                }
                if (!(info.Session is ISessionMyCloud))
                {
                    return false;
                }

                IFileSystemChanges changes = info.Changes;
                if (changes != null && changes.ShareMissing(path))
                {
                    IFolder rightFolder = info.Session.Folder.Folder(path);
                    NotifyMissing(ref info, rightFolder.FullName);
                    found = true;
                }
            }
            catch (Exception ee)
            {
                LogDebug(string.Empty, ee, MethodBase.GetCurrentMethod());
            }
            return found;
        }

        /// <summary>
        /// Picks the side whose session BasePath matches the right monitor's, and otherwise the
        /// left side. With no folderName it uses that side's root folder. It then clears any
        /// missing notice raised for that folder.
        /// </summary>
        private void ClearMissing(IFileSystemChanges changes, string folderName = "")
        {
            try
            {
                if (changes == null || changes.Session == null)
                {
                    return;
                }

                ChangeInfo side = changes.Session.BasePath == Right.Changes.Session.BasePath ? Right : Left;
                if (side == null || side.Session == null || side.Session.Folder == null || side.Changes == null)
                {
                    return;
                }
                if (string.IsNullOrEmpty(folderName))
                {
                    folderName = side.Session.Folder.FullName;
                }
                NotifyMissing(ref side, folderName, true);
            }
            catch (Exception e)
            {
                LogException(e.ToString());
            }
        }

        /// <summary>
        /// Raises or clears a missing-share notice for cloud sessions and a missing-folder notice
        /// for others. The notice is keyed by folderName in the side's ClearMissingList. Any
        /// failure, such as a session without a folder, is logged and ignored.
        /// </summary>
        private void NotifyMissing(ref ChangeInfo info, string folderName, bool clearNotification = false)
        {
            try
            {
                string name = info.Session.Folder.Name;
                string leftPath = Left.Session.Folder.FriendlyPath;
                string rightPath = Right.Session.Folder.FriendlyPath;
                IFolder folder = info.Session.Folder.Folder(folderName);
                string relativeFolderPath = folder.FriendlyPath.TrimStart(folder.Root == null ? folder.FriendlyPath.ToCharArray() : folder.Root.FriendlyPath.ToCharArray());
                // ClearMissingList values: null means seen but never reported, true means reported
                // missing, false means cleared. A clear is sent only when the value is true, so
                // every clear follows a raise and repeated clears are suppressed.
                if (!info.ClearMissingList.Keys.Contains(folderName))
                {
                    info.ClearMissingList.TryAdd(folderName, null);
                }
                if (clearNotification)
                {
                    if (info.ClearMissingList[folderName].HasValue)
                    {
                        if (info.ClearMissingList[folderName].Value)
                        {
                            string msg = string.Empty;
                            if (info.Session is ISessionMyCloud)
                            {
                                NotifyEvents.ClearShareMissingEvent(ID, leftPath, rightPath);
                                NotifyEvents.ClearInternalServerErrorEvent(ID, FriendlyName);
                                msg = string.Format("Share {0} is found - resume syncing to {1}, {2}", name, FriendlyName, ID);
                            }
                            else
                            {
                                NotifyEvents.ClearFolderMissingEvent(ID, relativeFolderPath);
                            }
                            info.ClearMissingList[folderName] = false;
                            LogMessage(msg);
                        }
                    }
                }
                else
                {
                    string msg = string.Empty;
                    if (info.Session is ISessionMyCloud)
                    {
                        NotifyEvents.RaiseShareMissingEvent(ID, leftPath, rightPath, name, FriendlyName);
                        msg = string.Format("Share {0} is missing - unable to sync {1}, {2}", name, FriendlyName, ID);
                    }
                    else
                    {
                        NotifyEvents.RaiseFolderMissingEvent(ID, relativeFolderPath);
                    }
                    info.ClearMissingList[folderName] = true;
                    LogException(msg);
                }
            }
            catch (Exception e)
            {
                LogException(e.Message);
            }
        }

        /// <summary>
        /// The first caller begins the manifest transaction and later callers only raise the count.
        /// Locking the manifest object keeps the test and the begin together across threads. A
        /// negative count is first reset to 0.
        /// </summary>
        private void IncrementTransactionCount(string calledFrom)
        {
            lock (this.Propagate.Manifest)
            {
                try
                {
                    if (Interlocked.Read(ref _transactionCount) < 0)
                    {
                        Interlocked.Exchange(ref _transactionCount, 0);
                    }
                    if (Interlocked.Read(ref _transactionCount) == 0)
                    {
                        Propagate.Manifest.BeginTransaction();
                    }
                    Interlocked.Increment(ref _transactionCount);
                }
                catch (Exception e)
                {
                    string msg = string.Format("{0}  Sync increment transaction {1}, {2}.", calledFrom, FriendlyName, ID);
                    LogException(msg, e, MethodBase.GetCurrentMethod());
                }
            }
        }

        /// <summary>
        /// The caller that brings the count to zero updates the to-do counts and commits. A count
        /// that would go negative is held at 0, so an extra decrement also commits.
        /// </summary>
        private void DecrementTransactionCount(string calledFrom)
        {
            lock (this.Propagate.Manifest)
            {
                try
                {
                    Interlocked.Decrement(ref _transactionCount);
                    if (Interlocked.Read(ref _transactionCount) < 0)
                    {
                        Interlocked.Exchange(ref _transactionCount, 0);
                    }
                    if (Interlocked.Read(ref _transactionCount) == 0)
                    {
                        Propagate.Manifest.UpdateToDoCounts();
                        Propagate.Manifest.CommitTransaction();
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("{0}  Sync decrement transaction {1}, {2}.", calledFrom, FriendlyName, ID);
                    LogException(msg, e, MethodBase.GetCurrentMethod());
                }
            }
        }
        #endregion

        /// <summary>
        /// Writes text logs to a file named FriendlyName-ID.log under the app name and the current
        /// user's name, so each job and user has its own file. It must run before any Log* method,
        /// because those call Logger directly.
        /// </summary>
        private void InitializeLogger()
        {
            NameValueCollection col = new NameValueCollection();
            col.Add("AppName", Path.Combine(SyncLog.AppName, Environment.UserName));
            col.Add("LogType", "txt");
            col.Add("LogFileName", FriendlyName + "-" + ID + ".log");
            col.Add("LogFileMaxSize", "16");
            Logger = new Logger(col);
            Logger.Log(string.Format("Sync version: {0}", SyncController.ProductVersion), "");
        }

        public void LogMessage(string message)
        {
            LogMessage(message, (MethodBase)null);
        }

        public void LogMessage(string message, MethodBase method = null)
        {
            Logger.Log(message, method == null ? string.Empty : method.Name);
        }

        public void LogException(string message)
        {
            LogException(message, (MethodBase)null);
        }

        public void LogException(string message, MethodBase method = null)
        {
            LogException(message, (System.Exception)null, method);
        }

        public void LogException(System.Exception ex, MethodBase method = null)
        {
            LogException(string.Empty, ex, method);
        }

        public void LogException(MethodBase method = null, System.Exception ex = null, object[] values = null)
        {
            LogException(string.Empty, ex, method);
        }

        /// <summary>
        /// Writes "message - detail". The detail is the full exception text when the controller's
        /// LogDebug is on, just its Message otherwise, and empty with no exception; message "Copy
        /// failed" with no exception logs "Copy failed - ".
        /// </summary>
        public void LogException(string message, System.Exception ex = null, MethodBase method = null)
        {
            Logger.LogError(string.Format("{0} - {1}", message, ex == null ? string.Empty : SyncController.LogDebug ? ex.ToString() : ex.Message), method == null ? string.Empty : method.Name);
        }

        public void LogDebug(string message)
        {
            LogDebug(message, (MethodBase)null);
        }

        public void LogDebug(string message, MethodBase method = null)
        {
            LogDebug(message, (System.Exception)null, method);
        }

        /// <summary>
        /// Debug lines go through the normal Log call with a fixed "*** DEBUG *** " prefix, so they
        /// can be picked out in the same file.
        /// </summary>
        public void LogDebug(string message, System.Exception ex = null, MethodBase method = null)
        {
            Logger.Log("*** DEBUG *** " + message, method == null ? string.Empty : method.Name, ex);
        }

        /// <summary>
        /// State for one OnBeginTransfer pass, passed by ref into TransferItem. lastPairID and
        /// lastDirID start at -1, so the first item always loads its paths. x and ofY are the
        /// progress position and total shown in the copy-progress events.
        /// </summary>
        public struct TransferState
        {
            public List<long> verifiedPairPaths;
            public long lastPairID;
            public long lastDirID;
            public string lastDir;
            public string left;
            public string right;
            public long x;
            public long ofY;
        }

        /// <summary>
        /// Fields are public and set directly by SetUpSync, CleanUpSync and OnAccessDenied. Null
        /// Session or Changes means that side is not connected or has been torn down.
        /// </summary>
        public class ChangeInfo
        {
            public ISession Session;
            public IFileSystemChanges Changes;
            public RegisteredWaitHandle PropagateChangesWait;
            public AutoResetEvent PropagateChangesEvent { get; set; }
            /// <summary>
            /// Maps a folder name to its missing-notice state for this side: null means never
            /// reported, true means reported, false means cleared.
            /// </summary>
            public ConcurrentDictionary<string, bool?> ClearMissingList = new ConcurrentDictionary<string, bool?>();
        }

        /// <summary>
        /// State queued to OnPropagateChanges for one pair, carrying the pair's paths and both
        /// monitors as they were when it was queued.
        /// </summary>
        public class PropagateChangeInfo
        {
            public Tuple<string, string> SyncPair { get; set; }
            public IFileSystemChanges LeftChanges { get; set; }
            public IFileSystemChanges RightChanges { get; set; }

            /// <summary>
            /// Shows the pair's paths when a pair is set, and otherwise the default type name.
            /// </summary>
            public override string ToString()
            {
                if (SyncPair == null)
                {
                    return base.ToString();
                }
                return SyncPair.ToString();
            }
        }
    }
}
