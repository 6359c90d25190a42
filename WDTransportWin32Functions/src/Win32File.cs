namespace WDTransportWin32.Functions
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using WDTransport.Factories;
    using WDTransport.Functions;
    using WDTransportWin32.Factories;

    /// <summary>
    /// Contains information about a file on the Windows file system.
    /// </summary>
    public class Win32File : Win32Item, IFile
    {
        public string Extension
        {
            get { return PathHelper.GetFileExtension(Name); }
        }

        /// <summary>
        /// Copy the specified <paramref name="sourceStream"/> (source) to the specified <paramref name="destinationStream"/> (destination).
        /// </summary>
        /// <param name="notifyItem">The <see cref="IItem"/> this stream is operating on (for status notification only)</param>
        /// <param name="sourceStream">The source <see cref="IStream"/></param>
        /// <param name="destinationStream">The destination <see cref="IStream"/></param>
        /// <param name="token">The <see cref="CancellationToken"/> to use</param>
        /// <param name="notify">The <see cref="FileCopyProgressDelegate"/> to use for progress notification</param>
        private void Copy(IItem notifyItem, IStream sourceStream, IStream destinationStream, CancellationToken token, FileCopyProgressDelegate<IItem, ulong, ulong> notify)
        {
            // Progress is forwarded only when a callback is given; a null progress delegate is
            // passed through otherwise.
            CopyProgressDelegate<ulong, ulong> progress = null;
            if (notify != null)
            {
                progress = (copied, total) =>
                {
                    notify(notifyItem, copied, total);
                };
            }

            destinationStream.Write(sourceStream, token, progress);
        }

        /// <summary>
        /// Copy the specified <paramref name="sourceStream"/> (source) into this item.
        /// </summary>
        /// <param name="notifyItem">The <see cref="IItem"/> this stream is operating on (for status notification only)</param>
        /// <param name="sourceStream">The source <see cref="IStream"/></param>
        /// <param name="token">The <see cref="CancellationToken"/> to use</param>
        /// <param name="overwrite">Specify true to overwrite when it already exists</param>
        /// <param name="notify">The <see cref="FileCopyProgressDelegate"/> to use for progress notification</param>
        private void CopyStream(IItem notifyItem, IStream sourceStream, CancellationToken token, bool overwrite, FileCopyProgressDelegate<IItem, ulong, ulong> notify)
        {
            // The flag stays false until the destination has been opened, so a failure to open
            // (for example because the file exists) never deletes a file this call did not create
            // or truncate.
            bool failed = false;
            try
            {
                using (var destinationStream = OpenWrite(overwrite))
                {
                    // From here on the destination may hold partial data, so any exception deletes
                    // it before rethrowing.
                    failed = true;
                    Copy(notifyItem, sourceStream, destinationStream, token, notify);
                }
            }
            catch
            {
                if (failed)
                {
                    // If Delete itself throws, that exception replaces the original copy error.
                    Delete();
                }

                throw;
            }
        }

        /// <summary>
        /// Copy the sourceStream specified in <paramref name="source"/>.
        /// </summary>
        /// <param name="source">The source <see cref="IFile"/> from which to copy the stream</param>
        /// <param name="token">The <see cref="CancellationToken"/> to use</param>
        /// <param name="notify">The <see cref="FileCopyProgressDelegate"/> to use for progress notification</param>
        private void CopyFile(IFile source, CancellationToken token, bool overwrite, FileCopyProgressDelegate<IItem, ulong, ulong> notify)
        {
            // As in CopyStream, the partial destination is deleted only once both streams are
            // open; a failure to open the source or the destination leaves existing files alone.
            bool failed = false;
            try
            {
                using (var sourceStream = source.OpenRead())
                using (var destinationStream = OpenWrite(source.Size, overwrite))
                {
                    failed = true;
                    Copy(source, sourceStream, destinationStream, token, notify);
                }
            }
            catch
            {
                if (failed)
                {
                    Delete();
                }

                throw;
            }
        }

        /// <summary>
        /// Delete the file
        /// </summary>
        public override void Delete()
        {
            // DeleteFile reports failure through the last Win32 error, which is turned into an
            // HRESULT exception.
            if (!WinApi.DeleteFile(FullName))
            {
                Marshal.ThrowExceptionForHR(WinApi.GetHRForLastWin32Error());
            }
        }

        /// <summary>
        /// Move this item to (directly under) the specified <paramref name="path"/>. The specified path may represent a file as (non existing) item.
        /// </summary>
        /// <param name="path">The path to move to</param>
        /// <param name="overwrite">Specify true to overwrite an existing item</param>
        /// <param name="modifiedTimeUTC">The optional last modified time in UTC</param>
        public override void Move(string path, bool overwrite, DateTime? modifiedTimeUTC = null)
        {
            // The existence check covers local and UNC path helpers only; any other helper skips
            // it, and MoveFileEx below always replaces an existing target because of
            // MOVEFILE_REPLACE_EXISTING.
            if (!overwrite)
            {
                if (this.PathHelper is Win32Path)
                {
                    if (((Win32Path)this.PathHelper).GetExists(this.PathHelper.GetAbsolutePath(path)))
                    {
                        uint err = 0x800700B7; // HRESULT for ERROR_ALREADY_EXISTS
                        Marshal.ThrowExceptionForHR((int)err);
                    }
                }
                else if (this.PathHelper is Win32UncPath && ((Win32UncPath)this.PathHelper).GetExists(this.PathHelper.GetAbsolutePath(path)))
                {
                    uint err = 0x800700B7; // HRESULT for ERROR_ALREADY_EXISTS
                    Marshal.ThrowExceptionForHR((int)err);
                }
            }

            // The timestamp is applied to the source before the move, so it travels with the file
            // to the new location.
            if (modifiedTimeUTC != null)
            {
                this.LastWriteTimeUTC = (DateTime)modifiedTimeUTC;
            }

            string destPath = this.PathHelper.GetAbsolutePath(path);

            // COPY_ALLOWED lets the move cross volumes as a copy and delete; WRITE_THROUGH makes
            // the call return only after that copy is flushed.
            if (!WinApi.MoveFileEx(this.FullName, destPath, (WinApi.MoveFileFlags.MOVEFILE_COPY_ALLOWED | WinApi.MoveFileFlags.MOVEFILE_REPLACE_EXISTING | WinApi.MoveFileFlags.MOVEFILE_WRITE_THROUGH)))
            {
                Marshal.ThrowExceptionForHR(WinApi.GetHRForLastWin32Error());
            }
        }

        /// <summary>
        /// Open a <see cref="Stream"/> to <see cref="IFile.Write(Stream, CancellationToken, FileCopyProgressDelegate)"/> to.
        /// </summary>
        /// <param name="overwrite">Specify true to overwrite when it already exists</param>
        /// <returns>The opened <see cref="Stream"/></returns>
        public virtual IStream OpenWrite(bool overwrite = false)
        {
            // A size of zero means no preallocation when the file is created.
            return OpenWrite(0UL,overwrite);
        }

        /// <summary>
        /// Open a <see cref="Stream"/> to <see cref="IFile.Write(Stream, CancellationToken, FileCopyProgressDelegate)"/> to.
        /// </summary>
        /// <param name="overwrite">Specify true to overwrite when it already exists</param>
        /// <returns>The opened <see cref="Stream"/></returns>
        protected virtual IStream OpenWrite(ulong size, bool overwrite = false)
        {
            // Normal just creates new ..
            WinApi.FileAttributes attributes = WinApi.FileAttributes.Normal | WinApi.FileAttributes.NotContentIndexed | WinApi.FileAttributes.SequentialScan;

            // ... backupsemantics allows to read and write from network shares
            if (this.Session is Win32Session)
            {
                // Backup semantics is added only for Win32Session sessions.
                attributes |= WinApi.FileAttributes.BackupSemantics;
            }

            // With overwrite the file is created or truncated and preallocated to size; without it
            // only a new file is created, and an existing one is refused.
            return overwrite ? Win32FileStream.CreateNew(this, WinApi.FileAccess.ReadWrite, FileShare.Read, attributes,size) : Win32FileStream.OpenReadWrite(this, FileMode.CreateNew, FileShare.Read, attributes);
        }

        /// <summary>
        /// Open a <see cref="Stream"/> from <see cref="IFile.Read(Stream, CancellationToken, FileCopyProgressDelegate)"/>.
        /// </summary>
        /// <returns>The opened <see cref="Stream"/></returns>
        public virtual IStream OpenRead()
        {
            // Normal opens a file ..
            WinApi.FileAttributes attributes = WinApi.FileAttributes.Normal | WinApi.FileAttributes.SequentialScan;

            // ... backupsemantics allows to read and write from network shares
            if (Session is Win32Session)
            {
                attributes |= WinApi.FileAttributes.BackupSemantics;
            }

            // Readers share ReadWrite so the file can be read while another handle writes to it.
            return Win32FileStream.Open(this, FileMode.Open, WinApi.FileAccess.Read, FileShare.ReadWrite, attributes);
        }

        /// <summary>
        /// Copy the specified <paramref name="sourceStream"/> into this item.
        /// </summary>
        /// <param name="notifyItem">The <see cref="IItem"/> this stream is operating on (for status notification only)</param>
        /// <param name="sourceStream">The <see cref="IStream"/> from which to copy</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> to use</param>
        /// <param name="overwrite">Specify true to overwrite when it already exists</param>
        /// <param name="notify">The <see cref="FileCopyProgressDelegate"/> to use for progress notification</param>
        public void Copy(IItem notifyItem, IStream sourceStream, CancellationToken cancellationToken, bool overwrite = false, FileCopyProgressDelegate<IItem, ulong, ulong> notify = null)
        {
            // This existence check and the one in each Copy overload run before any stream is
            // opened, so a refused copy never touches the destination.
            if (this.Exists && !overwrite)
            {
                uint err = 0x800700B7; // HRESULT for ERROR_ALREADY_EXISTS
                Marshal.ThrowExceptionForHR((int)err);
            }
            CopyStream(notifyItem, sourceStream, cancellationToken, overwrite, notify);
        }

        /// <summary>
        /// Copy the specified <paramref name="sourceStream"/> into this item.
        /// </summary>
        /// <param name="notifyItem">The <see cref="IItem"/> this stream is operating on (for status notification only)</param>
        /// <param name="sourceStream">The <see cref="IStream"/> from which to copy</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> to use</param>
        /// <param name="overwrite">Specify true to overwrite when it already exists</param>
        /// <param name="notify">The <see cref="FileCopyProgressDelegate"/> to use for progress notification</param>
        public Task CopyAsync(IItem notifyItem, IStream sourceStream, CancellationToken cancellationToken, bool overwrite = false, FileCopyProgressDelegate<IItem, ulong, ulong> notify = null)
        {
            // The existence check throws synchronously on the calling thread instead of faulting
            // the returned task.
            if (this.Exists && !overwrite)
            {
                uint err = 0x800700B7; // HRESULT for ERROR_ALREADY_EXISTS
                Marshal.ThrowExceptionForHR((int)err);
            }
            return Task.Factory.StartNew(() =>
            {
                CopyStream(notifyItem, sourceStream, cancellationToken, overwrite, notify);
            }, cancellationToken);
        }

        /// <summary>
        /// Copy the specified <paramref name="source"/> into this item.
        /// </summary>
        /// <param name="source">The source <see cref="IFile"/> from which to copy the stream</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> to use</param>
        /// <param name="overwrite">Specify true to overwrite when it already exists</param>
        /// <param name="notify">The <see cref="FileCopyProgressDelegate"/> to use for progress notification</param>
        public void Copy(IFile source, CancellationToken cancellationToken, bool overwrite = false, FileCopyProgressDelegate<IItem, ulong, ulong> notify = null)
        {
            if (this.Exists && !overwrite)
            {
                uint err = 0x800700B7; // HRESULT for ERROR_ALREADY_EXISTS
                Marshal.ThrowExceptionForHR((int)err);
            }
            CopyFile(source, cancellationToken, overwrite, notify);
        }

        /// <summary>
        /// Copy the specified <paramref name="source"/> into this item.
        /// </summary>
        /// <param name="source">The source <see cref="IFile"/> from which to copy the stream</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> to use</param>
        /// <param name="overwrite">Specify true to overwrite when it already exists</param>
        /// <param name="notify">The <see cref="FileCopyProgressDelegate"/> to use for progress notification</param>
        public Task CopyAsync(IFile source, CancellationToken cancellationToken, bool overwrite = false, FileCopyProgressDelegate<IItem, ulong, ulong> notify = null)
        {
            if (this.Exists && !overwrite)
            {
                uint err = 0x800700B7; // HRESULT for ERROR_ALREADY_EXISTS
                Marshal.ThrowExceptionForHR((int)err);
            }
            return Task.Factory.StartNew(() =>
            {
                CopyFile(source, cancellationToken, overwrite, notify);
            }, cancellationToken);
        }

        public Win32File(string name, IFolder parent)
        {
            if (parent == null)
            {
                throw new NullReferenceException("IFolder parent cannot be null.");
            }

            if (name == null)
            {
                throw new NullReferenceException("File name cannot be null.");
            }

            // A null name is already rejected above, so this check only catches the empty string.
            if (string.IsNullOrEmpty(name))
            {
                throw new NullReferenceException("File name not specified.");
            }

            this.Session = parent.Session;
            this.TransportPath = this.PathHelper.Combine(parent.TransportPath, name, '\\');
            this.FullName = this.PathHelper.GetAbsolutePath(this.TransportPath);
            this.Name = this.PathHelper.GetFileName(this.TransportPath);
        }

        public Win32File(IFolder parent, WinApi.WIN32_FIND_DATA data)
        {
            if (parent == null)
            {
                throw new NullReferenceException("IFolder parent cannot be null.");
            }

            this.Session = parent.Session;
            this.TransportPath = this.PathHelper.Combine(parent.TransportPath, data.cFileName, '\\');
            this.FullName = this.PathHelper.GetAbsolutePath(this.TransportPath);
            // Trailing separators are trimmed so the name is the last path segment.
            this.Name = this.PathHelper.GetFileName(this.TransportPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

            _attributes = data.dwFileAttributes;
            _creationTimeUTC = WinApi.DateFromFileTime(data.ftCreationTime);
            _lastAccessTimeUTC = WinApi.DateFromFileTime(data.ftLastAccessTime);
            _lastWriteTimeUTC = WinApi.DateFromFileTime(data.ftLastWriteTime);
            // The file size is rebuilt from two 32-bit halves, e.g. high 1 and low 5 give
            // 4294967301 bytes.
            _size = ((ulong)data.nFileSizeHigh << 32) | (data.nFileSizeLow);
        }
    }
}
