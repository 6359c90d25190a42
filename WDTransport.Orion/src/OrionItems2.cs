namespace WDTransport.Orion
{
    using System.Threading;
    using WDTransport.Functions;

    /// <summary>
    /// Cursors are not supported: every listing is a full one, and Cursor is only kept.
    /// </summary>
    public class OrionItems2 : IItems2<IItem>
    {
        private readonly OrionFolder Folder;
        private readonly FilterBy By;
        private readonly string Find;

        public OrionItems2(OrionFolder folder, FilterBy by, string find)
        {
            Folder = folder;
            By = by;
            Find = find;
        }

        public string LastFilesHash { get; set; }
        public string LastFoldersHash { get; set; }
        public string Cursor { get; internal set; }

        public bool CursorReset
        {
            get { return false; }
        }

        public bool CursorSupported
        {
            get { return false; }
        }

        /// <summary> An empty folder lists the listing's own folder. </summary>
        public IItems<IItem> Items(string folder, CancellationToken cancellationToken)
        {
            var target = string.IsNullOrEmpty(folder) ? Folder : (OrionFolder)Folder.Folder(folder);
            return new OrionItems(target, By, Find);
        }
    }
}
