using System;
using WDTransport;

namespace WDManifest
{
    public enum ResolutionTypes
    {
        NoRename,
        deleteOld,
        useLeft,
        useRight,
        RenameSource,
        keepOlder,
        RenameDest,
        RenameLeftDelete
    }

    /// <summary>
    /// None (0) is no operation; the queue never picks it. The sync engine names an operation by the
    /// side whose change it carries (DeleteLeftItem), the conflict resolver by its direction
    /// (DeleteLeftToRight): both names are one value. CreateInCloud and UpdateInCloud, which the
    /// analytics count, are the upload from the local left to the remote right.
    /// </summary>
    public enum ToDoOps
    {
        None,
        CopyLeftToRight,
        CopyRightToLeft,
        DeleteLeftItem,
        DeleteRightItem,
        WarnLeftToRightOnDestinationDeleted,
        WarnRightToLeftOnDestinationDeleted,
        RenameLeftItem,
        RenameRightItem,
        DeleteLeftToRight = DeleteLeftItem,
        DeleteRightToLeft = DeleteRightItem,
        RenameLeftToRight = RenameLeftItem,
        RenameRightToLeft = RenameRightItem,
        CreateInCloud = CopyLeftToRight,
        UpdateInCloud = CopyLeftToRight
    }

    public interface IToDoItem
    {
        /// <summary>
        /// Read-only here, unlike PairID and DirectoryID, so callers cannot reassign a record's
        /// identity.
        /// </summary>
        long RecordID { get; }
        long PairID { get; set; }
        long DirectoryID { get; set; }
        string Name { get; set; }
        string OldName { get; set; }
        UInt64 Size { get; set; }
        UInt32 LastWriteTime { get; set; }
        bool IsDirectory { get; set; }
        HostTypes HostType { get; set; }
        ToDoOps Op { get; set; }
        /// <summary>
        /// Kept apart from Op, so the planned operation survives alongside the one chosen to
        /// resolve a conflict.
        /// </summary>
        ToDoOps ResolutionOp { get; set; }
        long ErrorID { get; set; }
        long ConflictID { get; set; }
        ConflictTypes ConflictType { get; set; }
        ResolutionTypes ResolutionType { get; set; }
        /// <summary>
        /// The Temp fields carry their own name, offset, operation, size and time, separate from
        /// the item's main values.
        /// </summary>
        string TempName { get; set; }
        UInt64 TempOffset { get; set; }
        ToDoOps TempOp { get; set; }
        UInt64 TempSize { get; set; }
        UInt32 TempLastWriteTime { get; set; }
        /// <summary>
        /// The Recorded fields hold a second size and write time next to Size and LastWriteTime.
        /// </summary>
        bool Recorded { get; set; }
        UInt64 RecordedSize { get; set; }
        UInt32 RecordedLastWriteTime { get; set; }
        /// <summary>
        /// Read-only, so callers cannot set when the item became pending.
        /// </summary>
        DateTime PendingSince { get; }
        void CreateErrorID();
        void CreateConflictID();
    }
}
