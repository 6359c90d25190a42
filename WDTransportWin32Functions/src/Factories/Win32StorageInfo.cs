namespace WDTransportWin32.Factories
{
    using System.IO;
    using WDTransport.Factories;

    /// <summary>
    /// The capacity of the volume of a local path.
    /// </summary>
    public class Win32StorageInfo : IStorageInfo
    {
        private readonly DriveInfo _drive;

        public Win32StorageInfo(string path)
        {
            // Only the root of the path is kept. A path without a root gives an empty root, which
            // DriveInfo rejects.
            _drive = new DriveInfo(Path.GetPathRoot(path));
        }

        public ulong TotalCapacity
        {
            get { return (ulong)_drive.TotalSize; }
        }

        public ulong FreeCapacity
        {
            // This is the space free to the current user, which a quota can make less than the
            // volume's total free space.
            get { return (ulong)_drive.AvailableFreeSpace; }
        }
    }
}
