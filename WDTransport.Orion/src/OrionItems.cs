namespace WDTransport.Orion
{
    using System.Collections.Generic;
    using System.Linq;
    using WDOrionAPI.Concrete;
    using WDTransport.Functions;

    /// <summary>
    /// The listing of a folder of the device, read in one call on the first MoveNext; folders come
    /// before files, and each item keeps the record the listing gave.
    /// </summary>
    public class OrionItems : BaseItems
    {
        private List<MetaDirectoryInfo> Entries;
        private int Index;
        private MetaDirectoryInfo Entry;

        public OrionItems(OrionFolder folder, FilterBy by = FilterBy.FilesAndFolders, string find = "*")
        {
            Init(folder, by, find);
        }

        private OrionFolder OrionFolder
        {
            get { return (OrionFolder)Folder; }
        }

        protected override IItem CreateFolderItem(string name)
        {
            return new OrionFolder((OrionSession)Folder.Session, Folder.PathHelper.Combine(Folder.TransportPath, name, '\\'), Entry);
        }

        protected override IItem CreateFileItem(string name, ulong size)
        {
            return new OrionFile((OrionSession)Folder.Session, Folder.PathHelper.Combine(Folder.TransportPath, name, '\\'), (MetaFileInfo)Entry);
        }

        public override bool MoveNext()
        {
            if (Entries == null)
            {
                var listing = OrionFolder.List();
                // Folders come first because Directories is placed before Files. A null array from
                // the listing counts as empty.
                Entries = (listing.Directories ?? new MetaDirectoryInfo[0]).Concat(listing.Files ?? new MetaFileInfo[0]).ToList();
                Index = 0;
            }
            while (Index < Entries.Count)
            {
                // Index moves on before the filter runs, so a skipped record is never read again.
                // Entry is the record the item factories use.
                Entry = Entries[Index++];
                var file = Entry as MetaFileInfo;
                // A MetaFileInfo counts as a file with its size. Any other record counts as a
                // folder with size 0.
                if (MatchFilter(Entry.Name, file == null, file == null ? 0 : file.Size))
                {
                    return true;
                }
            }
            return false;
        }

        public override void Reset()
        {
            // The next MoveNext lists the folder anew from the device.
            Entries = null;
            Item = null;
        }
    }
}
