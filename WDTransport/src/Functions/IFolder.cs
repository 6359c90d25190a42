namespace WDTransport.Functions
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// A folder of a transport.
    /// </summary>
    public interface IFolder : IItem
    {
        /// <summary>
        /// Create the folder.
        /// </summary>
        void Create();

        /// <summary>
        /// The file of the specified name (or path) under this folder.
        /// </summary>
        IFile File(string name);

        /// <summary>
        /// The folder of the specified name (or path) under this folder.
        /// </summary>
        IFolder Folder(string name);

        /// <summary>
        /// List the items of this folder.
        /// </summary>
        /// <param name="by">The kinds of items to list</param>
        /// <param name="find">The name pattern (wildcards * and ?)</param>
        IItems<IItem> Items(FilterBy by = FilterBy.FilesAndFolders, string find = "*");

        /// <summary>
        /// List the items of this folder on a task.
        /// </summary>
        Task<IItems<IItem>> ItemsAsync(CancellationToken cancellationToken, FilterBy by = FilterBy.FilesAndFolders, string find = "*");
    }
}
