/*
 * Status events of a sync, raised by the sync parts. Most are keyed by a mailbox ID. Some error
 * states have a Raise and a Clear method, such as MinimumFW, LoginFailed, ShareMissing,
 * FolderMissing, DiskFull and InternalServerError, while others are only raised.
 */
using System;


namespace VelroTor.SyncOps.Sync
{
    public interface INotifyEvents
    {
        void RaiseMinimumFWEvent(String mailboxid, String productName, String productVersion, String minimumFWVersion,  String deviceName);
        void ClearMinimumFWEvent(String mailboxid);
        void RaiseLoggingEvent(String mailboxid, String name);
        void RaiseLoggedInEvent(String mailboxid, String name);
        void RaiseLoginFailedEvent(String mailboxid, String user, String name);
        void ClearLoginFailedEvent(String mailboxid, String user, String name);
        void RaiseDeviceMissingEvent(String mailboxid, String name);
        void RaiseOfflineEvent(String mailboxid);
        void RaiseShareMissingEvent(String mailboxid, String leftName, String rightName, String shareName, String deviceName);
        /// <summary>
        /// Takes the same mailbox ID and pair names as RaiseShareMissingEvent, without the share
        /// and device names.
        /// </summary>
        void ClearShareMissingEvent(String mailboxid, String leftName, String rightName);
        void RaiseFolderMissingEvent(String mailboxid, String folder);
        void ClearFolderMissingEvent(String mailboxid, String folder);
        void RaiseRootFolderMissingEvent(String eventid, String leftName, String rightName, String leftFriendlyPath, String rightFriendlyPath);
        void RaiseFileCopyProgressEvent(String mailboxid, String name, String file, Int32 percent);
        /// <summary>
        /// Reports progress as x of ofY, the same form as IPropagate.GetNextItem. The Int32
        /// overload takes a percent instead.
        /// </summary>
        void RaiseFileCopyProgressEvent(String mailboxid, String name, String file, Int64 x, Int64 ofY);
        void RaiseFileCopiedEvent(String mailboxid, String name, String file, String fullname);
        void RaiseFileDeletedEvent(String mailboxid, String name, String file);
        void RaiseFileRenamedEvent(String mailboxid, String name, String oldFile, String newFile, String fullNewFile);
        /// <summary>
        /// FileSystemChanges raises this before a pair's first scan, with the session's friendly
        /// name (empty when there is no session) and the folder's friendly path.
        /// </summary>
        void RaiseScanningEvent(String mailboxid, String mailslot, String folder);
        void RaiseProcessingFolderEvent(String mailboxid, String mailslot, String folder);
        void RaiseProcessingEvent(String mailboxid, String mailslot, String name);
        void RaiseUpToDateEvent(String mailboxid, String name);
        void RaisePendingEvent(String mailboxid, String name, Int64 x);
        void RaiseIsInitializingEvent(String mailboxid, String name);
        void RaiseIsPausedEvent(String mailboxid, String name);
        void RaiseDiskFullErrorEvent(String mailboxid, String name);
        void ClearDiskFullErrorEvent(String mailboxid);
        /// <summary>
        /// Like RaiseRootFolderMissingEvent, this is keyed by an event ID and both friendly paths
        /// of the pair rather than by a mailbox ID. ex carries the failure.
        /// </summary>
        void RaiseFileErrorEvent(String eventid, String leftFriendlyPath, String rightFriendlyPath, String name, Exception ex);
        void RaiseInternalServerErrorEvent(String mailboxid, String name);
        void ClearInternalServerErrorEvent(String mailboxid, String name);
        void RaiseNameTooLongEvent(String mailboxid, String name, Int32 max);
        /// <summary>
        /// A file changed on both sides; conflictFile is the name the other version is kept under.
        /// </summary>
        void RaiseFileConflictEvent(String mailboxid, String name, String file, String conflictFile);
    }
}
