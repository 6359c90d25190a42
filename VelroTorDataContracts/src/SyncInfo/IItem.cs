/*
 * Read-only contract for one file or folder being copied: local display and real paths, the other
 * side's folder paths, an optional modified time for each copy, and its size in bytes.
 */
using System;

namespace VelroTorDataContracts.SyncInfo
{
    /// <summary>
    /// An interface for a file/folder copy item
    /// </summary>
    public interface IItem
    {
        String Name { get; }
        String LocalCopyDisplayFullPath { get; }
        String LocalCopyFullPath { get; }
        String LocalCopyFolderPath { get; }
        String OtherCopyDisplayFolderPath { get; }
        String OtherCopyFolderPath { get; }
        DateTime? LocalCopyModified { get; }
        DateTime? OtherCopyModified { get; }
        UInt64 Bytes { get; }
    }
}
