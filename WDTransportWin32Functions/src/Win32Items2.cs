/*
 * Holds a folder, filter and pattern, and returns a fresh Win32Items for that folder or one of its
 * subfolders on each Items call. The cursor and hash properties are only stored, and
 * CursorSupported stays false.
 */
namespace WDTransportWin32.Functions
{
    using System.Threading;
    using WDTransport.Functions;

    public class Win32Items2 : IItems2<IItem>
    {
        public string LastFilesHash { get; set; }
        public string LastFoldersHash { get; set; }
        public string Cursor { get; internal set; }

        public bool CursorReset { get; private set; }

        public bool CursorSupported { get; private set; }

        private readonly IFolder Folder;
        private readonly FilterBy By;
        private readonly string Find;

        public Win32Items2(IFolder folder, FilterBy by = FilterBy.FilesAndFolders, string find = "*")
        {
            Folder = folder;
            By = by;
            Find = find;
            this.CursorReset = false;
            this.CursorSupported = false;
        }

        public IItems<IItem> Items(string folder, CancellationToken cancellationToken)
        {
            // A null or empty name lists the root folder itself. Otherwise the name is combined
            // with the root's TransportPath and passed to Folder.Folder to build the child.
            IFolder f = string.IsNullOrEmpty(folder) ? Folder : Folder.Folder(Folder.PathHelper.Combine(Folder.TransportPath, folder, '\\'));
            return new Win32Items(f, By, Find);
        }
    }
}
