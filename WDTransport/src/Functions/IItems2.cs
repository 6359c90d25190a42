namespace WDTransport.Functions
{
    using System.Threading;

    /// <summary>
    /// A listing of a folder tree from a cursor.
    /// </summary>
    public interface IItems2<T>
    {
        /// <summary>The hash of the files of the last listing</summary>
        string LastFilesHash { get; set; }

        /// <summary>The hash of the folders of the last listing</summary>
        string LastFoldersHash { get; set; }

        /// <summary>The cursor the listing starts from</summary>
        string Cursor { get; }

        /// <summary>Whether the cursor was reset and a full listing is needed</summary>
        bool CursorReset { get; }

        /// <summary>Whether cursors are supported</summary>
        bool CursorSupported { get; }

        /// <summary>
        /// The items of the specified <paramref name="folder"/> (empty for the listing's own folder).
        /// </summary>
        IItems<T> Items(string folder, CancellationToken cancellationToken);
    }
}
