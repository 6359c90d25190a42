namespace WDTransport.Functions
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// A file of a transport.
    /// </summary>
    public interface IFile : IItem
    {
        /// <summary>The extension of the file name, with its dot</summary>
        string Extension { get; }

        /// <summary>
        /// Open a stream to write to.
        /// </summary>
        /// <param name="overwrite">Specify true to overwrite when it already exists</param>
        /// <returns>The opened <see cref="IStream"/></returns>
        IStream OpenWrite(bool overwrite = false);

        /// <summary>
        /// Open a stream to read from.
        /// </summary>
        /// <returns>The opened <see cref="IStream"/></returns>
        IStream OpenRead();

        /// <summary>
        /// Copy the specified <paramref name="sourceStream"/> into this file.
        /// </summary>
        void Copy(IItem notifyItem, IStream sourceStream, CancellationToken cancellationToken, bool overwrite = false, FileCopyProgressDelegate<IItem, ulong, ulong> notify = null);

        /// <summary>
        /// Copy the specified <paramref name="sourceStream"/> into this file on a task.
        /// </summary>
        Task CopyAsync(IItem notifyItem, IStream sourceStream, CancellationToken cancellationToken, bool overwrite = false, FileCopyProgressDelegate<IItem, ulong, ulong> notify = null);

        /// <summary>
        /// Copy the specified <paramref name="source"/> file into this file.
        /// </summary>
        void Copy(IFile source, CancellationToken cancellationToken, bool overwrite = false, FileCopyProgressDelegate<IItem, ulong, ulong> notify = null);

        /// <summary>
        /// Copy the specified <paramref name="source"/> file into this file on a task.
        /// </summary>
        Task CopyAsync(IFile source, CancellationToken cancellationToken, bool overwrite = false, FileCopyProgressDelegate<IItem, ulong, ulong> notify = null);
    }
}
