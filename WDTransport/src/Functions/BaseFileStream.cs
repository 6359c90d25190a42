namespace WDTransport.Functions
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The base of the streams of a transport; copies a whole stream through the transport's own
    /// <see cref="Read"/> and <see cref="Write(byte[], int, DateTime?)"/>.
    /// </summary>
    public abstract class BaseFileStream : IStream
    {
        /// <summary>The size of the buffer a stream copy goes through</summary>
        protected const int CopyBufferSize = 1024 * 1024;

        #region PROPERTIES

        /// <summary>Whether the stream was disposed</summary>
        protected bool Disposed { get; set; }

        public abstract ulong Size { get; }

        #endregion PROPERTIES

        #region PUBLIC METHODS

        public abstract int Read(byte[] array, int count);

        public abstract Task<int> ReadAsync(byte[] buffer, int count, CancellationToken cancellationToken);

        public abstract int Write(byte[] array, int count, DateTime? lastModified = null);

        public abstract Task<int> WriteAsync(byte[] buffer, int count, CancellationToken cancellationToken, DateTime? lastModified = null);

        public abstract ulong Seek(ulong offset, uint origin = 0);

        /// <summary>
        /// Read the source to its end and write each buffer here. The token is checked before each
        /// buffer; progress is reported after each write against the source's size.
        /// </summary>
        public virtual void Write(IStream source, CancellationToken token, CopyProgressDelegate<ulong, ulong> progress)
        {
            byte[] buffer = new byte[CopyBufferSize];
            ulong total = source.Size;
            ulong copied = 0;
            int read;
            while (true)
            {
                token.ThrowIfCancellationRequested();
                read = source.Read(buffer, buffer.Length);
                if (read <= 0)
                {
                    break;
                }
                Write(buffer, read);
                copied += (ulong)read;
                if (progress != null)
                {
                    progress(copied, total);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion PUBLIC METHODS

        #region PROTECTED METHODS

        protected virtual void Dispose(bool disposing)
        {
            Disposed = true;
        }

        #endregion PROTECTED METHODS
    }
}
