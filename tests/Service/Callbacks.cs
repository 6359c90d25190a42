using System;
using System.Collections.Concurrent;
using System.Threading;
using VelroTor.Notification;
using VelroTor.Restore;
using VelroTor.SyncService;
using VelroTorDataContracts.Notification;

namespace VelroTor.Tests.Service
{
    /// <summary>
    /// The clients' side of the services' callbacks: each records what it is called with.
    /// </summary>
    public class Callbacks : IVelroTorEvents, INotificationEvents, IRestoreEvents
    {
        /// <summary>
        /// The events stay set after the first call, so a test waiting on them later still sees it.
        /// </summary>
        public readonly ManualResetEvent DevicesChanged = new ManualResetEvent(false);
        public readonly ManualResetEvent Pinged = new ManualResetEvent(false);
        public int SyncPairsChanged;
        /// <summary>
        /// A test can block on Take until the service sends a notification.
        /// </summary>
        public readonly BlockingCollection<NotificationEvent> Notifications = new BlockingCollection<NotificationEvent>();
        public readonly BlockingCollection<string> Restores = new BlockingCollection<string>();

        public void OnDevicesChanged() { DevicesChanged.Set(); }
        /// <summary>
        /// Interlocked, so calls from more than one thread do not lose counts.
        /// </summary>
        public void OnSyncPairsChanged() { Interlocked.Increment(ref SyncPairsChanged); }
        public void OnConflicts(uint count) { }
        public void OnPing() { Pinged.Set(); }
        public void OnNotification(NotificationEvent notifyEvent, bool showDesktopNotifications) { Notifications.Add(notifyEvent); }
        /// <summary>
        /// Restore progress is ignored; only completion and failure are recorded, each with its
        /// guid.
        /// </summary>
        public void OnRestore(string fullpath, string name, short percent, Guid guid) { }
        public void OnRestoreComplete(Guid guid) { Restores.Add("complete " + guid); }
        public void OnRestoreFailed(string fullpath, string name, int hresult, Guid guid) { Restores.Add("failed " + guid); }
    }
}
