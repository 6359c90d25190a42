namespace WDTransport.Orion
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using WDOrionAPI.Concrete;
    using WDTransport.Functions;

    /// <summary>
    /// A folder of the device. File and Folder take a name under it or a whole transport path.
    /// </summary>
    public class OrionFolder : OrionItem, IFolder2
    {
        public OrionFolder(OrionSession session, string path, MetaDirectoryInfo info = null)
            : base(session, WithSeparator(path), info)
        {
        }

        protected override bool IsFolder
        {
            get { return true; }
        }

        /// <summary> The device lists no changes from a cursor; a cursor listing is a full one. </summary>
        public bool CursorSupported
        {
            get { return false; }
        }

        public void Create()
        {
            Provider.CreateDirectory(DevicePath);
            Changed();
        }

        public IFile File(string name)
        {
            return new OrionFile((OrionSession)Session, PathHelper.Combine(TransportPath, name, '\\'));
        }

        public IFolder Folder(string name)
        {
            return new OrionFolder((OrionSession)Session, PathHelper.Combine(TransportPath, name, '\\'));
        }

        public IItems<IItem> Items(FilterBy by = FilterBy.FilesAndFolders, string find = "*")
        {
            return new OrionItems(this, by, find);
        }

        public Task<IItems<IItem>> ItemsAsync(CancellationToken cancellationToken, FilterBy by = FilterBy.FilesAndFolders, string find = "*")
        {
            return Task.Factory.StartNew(() => Items(by, find), cancellationToken);
        }

        public IItems2<IItem> ItemsFromCursor(string cursor = null, FilterBy by = FilterBy.FilesAndFolders, string find = "*")
        {
            return new OrionItems2(this, by, find) { Cursor = cursor };
        }

        /// <summary> Lists this folder on the device. </summary>
        internal DirListing List()
        {
            return Provider.List(DevicePath);
        }

        private static string WithSeparator(string path)
        {
            return path.EndsWith("\\") || path.EndsWith("/") ? path : path + '\\';
        }
    }
}
