namespace WDTransport.Functions
{
    /// <summary>
    /// A folder that may list its changes from a cursor.
    /// </summary>
    public interface IFolder2 : IFolder
    {
        /// <summary>Whether the folder lists changes from a cursor</summary>
        bool CursorSupported { get; }

        /// <summary>
        /// The listing of this folder from the specified <paramref name="cursor"/>.
        /// </summary>
        IItems2<IItem> ItemsFromCursor(string cursor = null, FilterBy by = FilterBy.FilesAndFolders, string find = "*");
    }
}
