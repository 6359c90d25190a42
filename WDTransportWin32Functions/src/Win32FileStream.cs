/*
 * Wraps one Win32 file handle as an IStream for the IFile that owns it. The static factories Open,
 * OpenReadWrite and CreateNew all go through CreateFile, which opens the handle and throws the
 * HRESULT of the last Win32 error when the handle is invalid. After that, Open can truncate the
 * file and CreateNew can preallocate it. Read and Write call ReadFile and WriteFile synchronously,
 * and the async variants run those same calls on a task. Dispose closes the handle at most once.
 */
namespace WDTransportWin32.Functions
{
    using System;
    using System.IO;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.InteropServices;
    using System.Runtime.Remoting.Messaging;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Win32.SafeHandles;
    using WDTransport.Functions;

    /// <summary>
    /// Provides access to a file on the Windows file system.
    /// </summary>
    public class Win32FileStream : BaseFileStream
    {
        /// <summary>
        /// Move method for SetFilePointerEx, meaning the offset is counted from the start of the
        /// file.
        /// </summary>
        private const uint FILE_BEGIN = 0;

        /// <summary>
        /// Assigned only by CreateFile, and set back to null by Dispose(true); every Read, Write
        /// and Seek goes through this handle.
        /// </summary>
        protected SafeFileHandle FileHandle { get; set; }

        public Win32FileStream(IFile file)
        {
            this.File = file;
        }

        /// <summary>
        /// The finalizer closes the handle when the caller never disposes the stream. It leaves the
        /// SafeFileHandle reference in place because it passes disposing as false.
        /// </summary>
        ~Win32FileStream()
        {
            Dispose(false);
        }

        /// <summary>
        /// The Disposed flag keeps the handle from being closed twice. An invalid handle, as left
        /// by a failed CreateFile, is skipped rather than closed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                if (this.FileHandle != null)
                {
                    if (!this.FileHandle.IsInvalid)
                    {
                        this.FileHandle.Close();
                    }

                    if (disposing)
                    {
                        this.FileHandle = null;
                    }
                }
            }
            this.Disposed = true;
        }

        /// <summary>
        /// The owner of this instance
        /// </summary>
        internal IFile File { get; set; }

        internal static IStream Open(IFile file, FileMode mode, WinApi.FileAccess access, FileShare share, WinApi.FileAttributes attributes)
        {

            Win32FileStream stream = CreateFile(file, access, share, mode, attributes);
            // Create and Truncate end the file at zero length and rewind; Open, OpenOrCreate and
            // Append keep the existing content. The result of SetEndOfFile is not checked.
            if (mode == FileMode.Create || mode == FileMode.Truncate)
            {
                if (WinApi.SetFilePointerEx(stream.FileHandle, 0, IntPtr.Zero, FILE_BEGIN))
                {
                    WinApi.SetEndOfFile(stream.FileHandle);
                    WinApi.SetFilePointerEx(stream.FileHandle, 0, IntPtr.Zero, FILE_BEGIN);
                }
            }
            return stream;
        }

        /// <summary>
        /// Always asks for ReadWrite access and does no truncation or sizing. With
        /// FileMode.CreateNew, the open fails on an existing file, and CreateFile turns that
        /// failure into an exception.
        /// </summary>
        internal static IStream OpenReadWrite(IFile file, FileMode mode, FileShare share, WinApi.FileAttributes attributes)
        {

            return CreateFile(file, WinApi.FileAccess.ReadWrite, share, mode, attributes);
        }

        /// <summary>
        /// Opens with FileMode.Create, so an existing file is truncated rather than refused. For
        /// size 1048576, the pointer moves to byte 1048576, SetEndOfFile makes the file 1 MiB long,
        /// and the pointer goes back to 0 so writes start at the beginning. When the first seek
        /// fails, the file is left unallocated and no error is raised.
        /// </summary>
        internal static IStream CreateNew(IFile file, WinApi.FileAccess access, FileShare share, WinApi.FileAttributes attributes, ulong size)
        {
            Win32FileStream stream = CreateFile(file, access, share, FileMode.Create, attributes);
            // Allocate the file size
            if (size > 0)
            {
                if (WinApi.SetFilePointerEx(stream.FileHandle, size, IntPtr.Zero, FILE_BEGIN))
                {
                    WinApi.SetEndOfFile(stream.FileHandle);
                    WinApi.SetFilePointerEx(stream.FileHandle, 0, IntPtr.Zero, FILE_BEGIN);
                }
            }
            return stream;
        }
        /// <summary>
        /// The stream object is built before the handle is opened. When the open fails, the object
        /// is dropped, and its finalizer sees an invalid handle and closes nothing.
        /// </summary>
        private static Win32FileStream CreateFile(IFile file, WinApi.FileAccess access, FileShare share, FileMode mode, WinApi.FileAttributes attributes)
        {

            Win32FileStream stream = new Win32FileStream(file);

            // create the file
            stream.FileHandle = WinApi.CreateFile(file.FullName, access, share, IntPtr.Zero, mode, attributes, IntPtr.Zero);

            // The last Win32 error has to be read straight after CreateFile, before any other
            // Win32 call can overwrite it.
            if (stream.FileHandle.IsInvalid)
            {
                Marshal.ThrowExceptionForHR(WinApi.GetHRForLastWin32Error());
            }

            return stream;
        }

        /// <summary>
        /// The token only stops the task from starting. A ReadFile that is already running is not
        /// interrupted.
        /// </summary>
        public override Task<int> ReadAsync(byte[] buffer, int count, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew<int>(() =>
            {
                return this.Read(buffer, count);
            }, cancellationToken);
        }

        /// <summary>
        /// Reads the contents of the next buffer from the source <see cref="IFile"/>.
        /// </summary>
        /// <param name="array">The byte array to hold the read buffer</param>
        /// <returns>The number of bytes read.</returns>
        public override int Read(byte[] array, int count)
        {
            int bytesRead = 0;

            // Synchronous ReadFile with no OVERLAPPED structure. At end of file it succeeds with
            // bytesRead set to 0, so callers loop until they get 0.
            if (!WinApi.ReadFile(this.FileHandle, array, count, out bytesRead, IntPtr.Zero))
            {
                Marshal.ThrowExceptionForHR(WinApi.GetHRForLastWin32Error());
            }

            return bytesRead;
        }

        public override Task<int> WriteAsync(byte[] buffer, int count, CancellationToken cancellationToken, DateTime? lastModified = null)
        {
            return Task.Factory.StartNew<int>(() =>
            {
                return this.Write(buffer, count, lastModified);
            }, cancellationToken);
        }

        /// <summary>
        /// Writes the contents of the buffer into the destination <see cref="IFile"/>.
        /// </summary>
        /// <param name="array">The byte array to hold the buffer</param>
        public override int Write(byte[] array, int count, DateTime? lastModified = null)
        {
            int bytesWritten = 0;
            // The timestamp is applied only after WriteFile succeeds, and it is applied to the
            // owning IFile, not through the handle.
            if (!WinApi.WriteFile(this.FileHandle, array, count, out bytesWritten, IntPtr.Zero))
            {
                Marshal.ThrowExceptionForHR(WinApi.GetHRForLastWin32Error());
            }

            if (lastModified.HasValue)
            {
                if (lastModified != null)
                {
                    if (this.File != null)
                    {
                        this.File.LastWriteTimeUTC = (DateTime)lastModified;
                    }
                }
            }
            return bytesWritten;
        }

        /// <summary>
        /// Comes from the owning IFile rather than from the open handle.
        /// </summary>
        public override UInt64 Size
        {
            get { return File.Size; }
        }

        /// <summary>
        /// The origin goes straight to SetFilePointerEx as the move method: 0 from the start, 1
        /// from the current position, 2 from the end. For example, Seek(0, 2) returns the file
        /// length. The result of the call is not checked, so a failed seek returns 0.
        /// </summary>
        public override UInt64 Seek(UInt64 offset, UInt32 origin = 0)
        {
            UInt64 destPosition = 0;
            WinApi.SetFilePointerEx(FileHandle, offset, out destPosition, origin);
            return destPosition;
        }
    }
}
