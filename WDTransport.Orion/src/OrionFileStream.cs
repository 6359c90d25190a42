namespace WDTransport.Orion
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using WDTransport.Functions;
    using WDTransport.Orion.Providers;

    /// <summary>
    /// A stream on a device file: each Read and Write is one ranged call at the current position.
    /// A stream opened for writing starts the file anew (empty) on the device.
    /// </summary>
    public class OrionFileStream : BaseFileStream
    {
        private readonly IFile File;
        private readonly OrionProvider Provider;
        private readonly string DevicePath;
        private ulong Position;
        private ulong Length;

        public OrionFileStream(IFile file, OrionProvider provider, string devicePath, bool write)
        {
            File = file;
            Provider = provider;
            DevicePath = devicePath;
            if (write)
            {
                Provider.Write(DevicePath, 0, new byte[0], 0);
            }
            else
            {
                Length = file.Size;
            }
        }

        public override ulong Size
        {
            get { return Length; }
        }

        public override int Read(byte[] array, int count)
        {
            var read = Provider.Read(DevicePath, Position, array, count);
            Position += (ulong)read;
            return read;
        }

        public override Task<int> ReadAsync(byte[] buffer, int count, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(() => Read(buffer, count), cancellationToken);
        }

        /// <summary> Writes at the position; the last write time, when given, is set after. </summary>
        public override int Write(byte[] array, int count, DateTime? lastModified = null)
        {
            Provider.Write(DevicePath, Position, array, count);
            Position += (ulong)count;
            Length = Math.Max(Length, Position);
            if (lastModified.HasValue)
            {
                File.LastWriteTimeUTC = lastModified.Value;
            }
            return count;
        }

        public override Task<int> WriteAsync(byte[] buffer, int count, CancellationToken cancellationToken, DateTime? lastModified = null)
        {
            return Task.Factory.StartNew(() => Write(buffer, count, lastModified), cancellationToken);
        }

        /// <summary> origin 0: from the start, 1: from the position, 2: from the end. </summary>
        public override ulong Seek(ulong offset, uint origin = 0)
        {
            Position = origin == 1 ? Position + offset : origin == 2 ? Length + offset : offset;
            return Position;
        }
    }
}
