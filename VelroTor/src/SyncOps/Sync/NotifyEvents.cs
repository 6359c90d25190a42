using System;
using System.Collections.Generic;
using System.Reflection;

using VelroTor.Notification;

using VelroTorDataContracts.Notification;

namespace VelroTor.SyncOps.Sync
{
    /// <summary>
    /// Turns the sync engine's events into the notification events of the data contracts and hands
    /// each one to Notification, which publishes them to the INotification subscribers. Errors
    /// raised under a key are sent once until the matching Clear removes the key.
    /// </summary>
    public class NotifyEvents : INotifyEvents
    {
        /// <summary>
        /// Runs once, before the first use of the class, so NotificationService.Publish is
        /// subscribed once.
        /// </summary>
        static NotifyEvents()
        {
            Notification += NotificationService.Publish;
        }

        #region Events

        /// <summary>
        /// Static, so every sync's events reach the one notification service.
        /// </summary>
        public static event Action<NotificationEvent> Notification;

        #endregion

        #region Private Members

        /// <summary>
        /// Per instance: a key raised through one NotifyEvents does not stop another instance from
        /// sending it.
        /// </summary>
        private readonly HashSet<string> Raised = new HashSet<string>();

        #endregion

        #region Raise and Clear

        public void RaiseMinimumFWEvent(String mailboxid, String productName, String productVersion, String minimumFWVersion, String deviceName)
        {
            // The key holds only the mailbox, so a second call for the same mailbox sends nothing
            // until ClearMinimumFWEvent.
            RaiseOnce("MinimumFW" + mailboxid, new InfoNotificationEvent(), mailboxid, deviceName,
                string.Format("{0} {1} needs firmware version {2} or later on {3}.", productName, productVersion, minimumFWVersion, deviceName));
        }

        public void ClearMinimumFWEvent(String mailboxid)
        {
            Clear("MinimumFW" + mailboxid);
        }

        public void RaiseLoggingEvent(String mailboxid, String name)
        {
            SendStatus(mailboxid, name, string.Format("Logging in to {0}", name));
        }

        public void RaiseLoggedInEvent(String mailboxid, String name)
        {
            SendStatus(mailboxid, name, string.Format("Logged in to {0}", name));
        }

        public void RaiseLoginFailedEvent(String mailboxid, String user, String name)
        {
            // The status goes out on every failure; the error goes out once per mailbox and user.
            SendStatus(mailboxid, name, "Login failed");
            RaiseOnce("LoginFailed" + mailboxid + user, new FileErrorsNotificationEvent(), mailboxid, name,
                string.Format("{0} could not log in to {1}.", user, name));
        }

        public void ClearLoginFailedEvent(String mailboxid, String user, String name)
        {
            Clear("LoginFailed" + mailboxid + user);
        }

        public void RaiseDeviceMissingEvent(String mailboxid, String name)
        {
            SendStatus(mailboxid, name, string.Format("{0} is not available", name));
        }

        public void RaiseOfflineEvent(String mailboxid)
        {
            // There is no device name here, so the title is empty.
            SendStatus(mailboxid, string.Empty, "Offline");
        }

        public void RaiseShareMissingEvent(String mailboxid, String leftName, String rightName, String shareName, String deviceName)
        {
            RaiseOnce("ShareMissing" + mailboxid + leftName + rightName, new FileErrorsNotificationEvent(), mailboxid, deviceName,
                string.Format("The share {0} is missing on {1}; {2} is not synced.", shareName, deviceName, leftName));
        }

        public void ClearShareMissingEvent(String mailboxid, String leftName, String rightName)
        {
            Clear("ShareMissing" + mailboxid + leftName + rightName);
        }

        public void RaiseFolderMissingEvent(String mailboxid, String folder)
        {
            RaiseOnce("FolderMissing" + mailboxid + folder, new FileErrorsNotificationEvent(), mailboxid, folder,
                string.Format("The folder {0} is missing.", folder));
        }

        public void ClearFolderMissingEvent(String mailboxid, String folder)
        {
            Clear("FolderMissing" + mailboxid + folder);
        }

        /// <summary>
        /// Not keyed: every call sends the event, with eventid as its ID.
        /// </summary>
        public void RaiseRootFolderMissingEvent(String eventid, String leftName, String rightName, String leftFriendlyPath, String rightFriendlyPath)
        {
            Send(new InfoNotificationEvent(), eventid, leftName,
                string.Format("The sync folders {0} and {1} were missing and are set up again.", leftFriendlyPath, rightFriendlyPath));
        }

        public void RaiseFileCopyProgressEvent(String mailboxid, String name, String file, Int32 percent)
        {
            SendStatus(mailboxid, name, string.Format("Copying {0} ({1}%)", file, percent));
        }

        /// <summary>
        /// For example, x 3 and ofY 10 give "Syncing 3 of 10: " followed by the file.
        /// </summary>
        public void RaiseFileCopyProgressEvent(String mailboxid, String name, String file, Int64 x, Int64 ofY)
        {
            SendStatus(mailboxid, name, string.Format("Syncing {0} of {1}: {2}", x, ofY, file));
        }

        /// <summary>
        /// The title carries the full path, which the menu opens and shares; the description is
        /// the name it shows.
        /// </summary>
        public void RaiseFileCopiedEvent(String mailboxid, String name, String file, String fullname)
        {
            Send(new FileCopyNotificationEvent(), mailboxid, fullname, file);
        }

        public void RaiseFileDeletedEvent(String mailboxid, String name, String file)
        {
            // Here the title is the file and the description the name.
            Send(new FileDeleteNotificationEvent(), mailboxid, file, name);
        }

        public void RaiseFileRenamedEvent(String mailboxid, String name, String oldFile, String newFile, String fullNewFile)
        {
            // Reported as a copy of the new file, with its full path as the title.
            Send(new FileCopyNotificationEvent(), mailboxid, fullNewFile, newFile);
        }

        public void RaiseScanningEvent(String mailboxid, String mailslot, String folder)
        {
            SendStatus(mailboxid, mailslot, string.Format("Scanning {0}", folder));
        }

        public void RaiseProcessingFolderEvent(String mailboxid, String mailslot, String folder)
        {
            SendStatus(mailboxid, mailslot, string.Format("Processing {0}", folder));
        }

        public void RaiseProcessingEvent(String mailboxid, String mailslot, String name)
        {
            SendStatus(mailboxid, mailslot, string.Format("Processing {0}", name));
        }

        public void RaiseUpToDateEvent(String mailboxid, String name)
        {
            SendStatus(mailboxid, name, "Up to date");
        }

        public void RaisePendingEvent(String mailboxid, String name, Int64 x)
        {
            SendStatus(mailboxid, name, string.Format("{0} files to sync", x));
        }

        public void RaiseIsInitializingEvent(String mailboxid, String name)
        {
            SendStatus(mailboxid, name, "Initializing");
        }

        public void RaiseIsPausedEvent(String mailboxid, String name)
        {
            SendStatus(mailboxid, name, "Paused");
        }

        public void RaiseDiskFullErrorEvent(String mailboxid, String name)
        {
            RaiseOnce("DiskFull" + mailboxid, new FileErrorsNotificationEvent(), mailboxid, name,
                string.Format("{0} is full.", name));
        }

        public void ClearDiskFullErrorEvent(String mailboxid)
        {
            Clear("DiskFull" + mailboxid);
        }

        /// <summary>
        /// Without an exception the event carries no title or description, which tells the
        /// notifier that the error of this id is over.
        /// </summary>
        public void RaiseFileErrorEvent(String eventid, String leftFriendlyPath, String rightFriendlyPath, String name, Exception ex)
        {
            // Sent with an empty title and description, the clear signal described above.
            if (ex == null)
            {
                Send(new FileErrorNotificationEvent(), eventid, string.Empty, string.Empty);
                return;
            }
            Send(new FileErrorNotificationEvent(), eventid, name,
                string.Format("{0} could not be synced with {1}: {2}", leftFriendlyPath, rightFriendlyPath, ex.Message));
        }

        public void RaiseInternalServerErrorEvent(String mailboxid, String name)
        {
            RaiseOnce("InternalServerError" + mailboxid, new FileErrorsNotificationEvent(), mailboxid, name,
                string.Format("{0} reported an internal error.", name));
        }

        public void ClearInternalServerErrorEvent(String mailboxid, String name)
        {
            // The key ignores name, so it matches the key RaiseInternalServerErrorEvent builds
            // from the mailbox alone.
            Clear("InternalServerError" + mailboxid);
        }

        public void RaiseNameTooLongEvent(String mailboxid, String name, Int32 max)
        {
            // Not keyed, so each call sends the event.
            Send(new FileErrorsNotificationEvent(), mailboxid, name,
                string.Format("{0} is not synced: names are limited to {1} characters.", name, max));
        }

        public void RaiseFileConflictEvent(String mailboxid, String name, String file, String conflictFile)
        {
            Send(new FileConflictsNotificationEvent(), mailboxid, name,
                string.Format("{0} was changed on both sides; the other version is kept as {1}.", file, conflictFile));
        }

        #endregion

        #region Private Methods

        private void SendStatus(string mailboxid, string name, string status)
        {
            Send(new SyncStatusNotificationEvent(), mailboxid, name, status);
        }

        private void RaiseOnce(string key, NotificationEvent notifyEvent, string eventid, string title, string description)
        {
            // Sync threads may share an instance; the lock guards the HashSet, and the send
            // happens outside it so a slow subscriber blocks no other raise.
            lock (Raised)
            {
                // Add returns false when the key is already there.
                if (!Raised.Add(key))
                {
                    return;
                }
            }
            Send(notifyEvent, eventid, title, description);
        }

        private void Clear(string key)
        {
            lock (Raised)
            {
                // Removing an absent key does nothing; Clear sends no event, and the next raise of
                // the key sends again.
                Raised.Remove(key);
            }
        }

        /// <summary>
        /// A subscriber's failure is logged and never reaches the sync engine.
        /// </summary>
        private void Send(NotificationEvent notifyEvent, string eventid, string title, string description)
        {
            try
            {
                notifyEvent.EventID = eventid;
                notifyEvent.EventTime = DateTime.UtcNow;
                notifyEvent.EventTitle = title;
                notifyEvent.EventDescription = description;
                // The handler is copied first, so an unsubscribe between the null check and the
                // call cannot leave it null.
                Action<NotificationEvent> handler = Notification;
                if (handler != null)
                {
                    handler(notifyEvent);
                }
            }
            catch (Exception ex)
            {
                // With an empty message, LogError logs the exception's message.
                SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod());
            }
        }

        #endregion
    }
}
