/*
 * Status values with explicit numbers, so a value keeps its meaning when it is stored or sent as
 * an integer. Reset is int.MaxValue, set well apart from the others, which run from 0 to 22
 * without gaps.
 */
namespace VelroTor.SyncOps
{
    public enum StatusType
    {
        Paused = 0,
        Offline = 1,
        DeviceMissing = 2,
        FolderMissing = 3,
        PendingCount = 4,
        Idle = 5,
        Progress = 6,
        CopyProgress = 7,
        Processing = 8,
        ScanningFolder = 9,
        ProcessingFolder = 10,
        NotConfigured = 11,
        LoginFailed = 12,
        LoggedIn = 13,
        LoggingIn = 14,
        Pending = 15,
        MinimumFWRequired = 16,
        DiskFull = 17,
        NameToLong = 18,
        InternalServerError = 19,
        FileCopy = 20,
        FileDelete = 21,
        FileRename = 22,
        Reset = 2147483647
    }
}
