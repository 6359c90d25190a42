namespace WDTransport.Orion
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using WDOrionAPI.Concrete;
    using WDTransport.Functions;

    /// <summary>
    /// A file of the device, read and written in ranges through OrionFileStream.
    /// </summary>
    public class OrionFile : OrionItem, IFile
    {
        public OrionFile(OrionSession session, string path, MetaFileInfo info = null)
            : base(session, path, info)
        {
        }

        protected override bool IsFolder
        {
            get { return false; }
        }

        public string Extension
        {
            get { return PathHelper.GetFileExtension(Name); }
        }

        /// <summary> Starts the file anew on the device (empty) and writes from its start. </summary>
        public IStream OpenWrite(bool overwrite = false)
        {
            Changed();
            return new OrionFileStream(this, Provider, DevicePath, true);
        }

        public IStream OpenRead()
        {
            return new OrionFileStream(this, Provider, DevicePath, false);
        }

        public void Copy(IItem notifyItem, IStream sourceStream, CancellationToken cancellationToken, bool overwrite = false, FileCopyProgressDelegate<IItem, ulong, ulong> notify = null)
        {
            CheckOverwrite(overwrite);
            CopyStream(notifyItem, sourceStream, cancellationToken, notify);
        }

        public Task CopyAsync(IItem notifyItem, IStream sourceStream, CancellationToken cancellationToken, bool overwrite = false, FileCopyProgressDelegate<IItem, ulong, ulong> notify = null)
        {
            CheckOverwrite(overwrite);
            // The overwrite check runs on the calling thread, so an existing file throws here
            // rather than through the task. The token only stops a copy that has not started yet.
            return Task.Factory.StartNew(() => CopyStream(notifyItem, sourceStream, cancellationToken, notify), cancellationToken);
        }

        public void Copy(IFile source, CancellationToken cancellationToken, bool overwrite = false, FileCopyProgressDelegate<IItem, ulong, ulong> notify = null)
        {
            CheckOverwrite(overwrite);
            CopyFile(source, cancellationToken, notify);
        }

        public Task CopyAsync(IFile source, CancellationToken cancellationToken, bool overwrite = false, FileCopyProgressDelegate<IItem, ulong, ulong> notify = null)
        {
            CheckOverwrite(overwrite);
            return Task.Factory.StartNew(() => CopyFile(source, cancellationToken, notify), cancellationToken);
        }

        #region Helpers

        /// <summary> An existing file is replaced only with overwrite (HRESULT of ERROR_ALREADY_EXISTS otherwise). </summary>
        private void CheckOverwrite(bool overwrite)
        {
            if (!overwrite && Exists)
            {
                throw new IOException(TransportPath, unchecked((int)0x800700B7));
            }
        }

        private void CopyFile(IFile source, CancellationToken token, FileCopyProgressDelegate<IItem, ulong, ulong> notify)
        {
            using (var sourceStream = source.OpenRead())
            {
                // Progress is reported against the source item.
                CopyStream(source, sourceStream, token, notify);
            }
        }

        /// <summary> A copy that fails once the file was started leaves no partial file behind. </summary>
        private void CopyStream(IItem notifyItem, IStream sourceStream, CancellationToken token, FileCopyProgressDelegate<IItem, ulong, ulong> notify)
        {
            // started turns true only once OpenWrite has returned, so a failure while opening
            // deletes nothing and an existing file is left alone.
            bool started = false;
            try
            {
                // The using block ends before catch runs, so Delete acts on a closed file.
                using (var destination = OpenWrite(true))
                {
                    started = true;
                    // Progress is passed on only when notify is given. The cast gives both
                    // branches of the conditional one delegate type.
                    destination.Write(sourceStream, token, notify == null ? (CopyProgressDelegate<ulong, ulong>)null : (copied, total) => notify(notifyItem, copied, total));
                }
            }
            catch
            {
                if (started)
                {
                    // If Delete throws, its exception is the one the caller gets instead of the
                    // copy's.
                    Delete();
                }
                throw;
            }
            finally
            {
                // Runs after success and failure alike, once the stream is disposed.
                Changed();
            }
        }

        #endregion
    }
}
