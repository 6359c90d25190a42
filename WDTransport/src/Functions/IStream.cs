namespace WDTransport.Functions
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// A stream opened on a file of a transport.
    /// </summary>
    public interface IStream : IDisposable
    {
        /// <summary>The size of the file in bytes</summary>
        ulong Size { get; }

        /// <summary>
        /// Read up to <paramref name="count"/> bytes into <paramref name="array"/>.
        /// </summary>
        /// <returns>The number of bytes read, 0 at the end</returns>
        int Read(byte[] array, int count);

        /// <summary>
        /// Read up to <paramref name="count"/> bytes into <paramref name="buffer"/> on a task.
        /// </summary>
        Task<int> ReadAsync(byte[] buffer, int count, CancellationToken cancellationToken);

        /// <summary>
        /// Write <paramref name="count"/> bytes of <paramref name="array"/>.
        /// </summary>
        /// <param name="lastModified">The optional last modified time to give the file</param>
        /// <returns>The number of bytes written</returns>
        int Write(byte[] array, int count, DateTime? lastModified = null);

        /// <summary>
        /// Write <paramref name="count"/> bytes of <paramref name="buffer"/> on a task.
        /// </summary>
        Task<int> WriteAsync(byte[] buffer, int count, CancellationToken cancellationToken, DateTime? lastModified = null);

        /// <summary>
        /// Write all of the <paramref name="source"/> stream into this stream.
        /// </summary>
        /// <param name="source">The stream to read from</param>
        /// <param name="token">The <see cref="CancellationToken"/> to use</param>
        /// <param name="progress">The optional progress callback</param>
        void Write(IStream source, CancellationToken token, CopyProgressDelegate<ulong, ulong> progress);

        /// <summary>
        /// Move the position to <paramref name="offset"/> from <paramref name="origin"/> (0 begin, 1 current, 2 end).
        /// </summary>
        /// <returns>The new position</returns>
        ulong Seek(ulong offset, uint origin = 0);
    }
}
