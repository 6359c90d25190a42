/*
 * Represents a directory and hands out its children. Directory listing goes through Win32Items,
 * used by Items, ItemsAsync and the recursive Delete, or through Win32Items2 for cursor-style
 * requests, which are not supported. The constructors make sure TransportPath ends with a
 * separator, so that child names combine under it, and they derive FullName and Name from it. Move
 * checks for an existing target only when overwrite is false and the path helper is Win32Path or
 * Win32UncPath. After that check, MoveFileEx always replaces an existing target.
 */
namespace WDTransportWin32.Functions
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using WDTransport.Functions;
    using WDTransport.Factories;
    using WDTransportWin32.Factories;

    /// <summary>
    /// Contains transport information about a folder on the Windows file system.
    /// </summary>
    public class Win32Folder : Win32Item, IFolder2
    {
        public void Create()
        {
            // The result of CreateDirectory is ignored, so an existing directory or a failed
            // create raises no error.
            WinApi.CreateDirectory(this.FullName, IntPtr.Zero);
        }

        public override void Delete()
        {
            // RemoveDirectory succeeds only on an empty directory, so every child is deleted
            // first. Subfolders recurse through their own Delete, and files go through
            // Win32File.Delete. An error from any child stops the walk and propagates.
            foreach (var item in Items(FilterBy.FilesAndFolders, "*"))
            {
                if (item is IFolder)
                {
                    item.Delete();
                }
                else if (item is IFile)
                {
                    item.Delete();
                }
            }
            if (!WinApi.RemoveDirectory(this.FullName))
            {
                Marshal.ThrowExceptionForHR(WinApi.GetHRForLastWin32Error());
            }
        }

        public override void Move(string path, bool overwrite, DateTime? modifiedTimeUTC = null)
        {
            if (!overwrite)
            {
                // Any other path helper skips the existence check, and MOVEFILE_REPLACE_EXISTING
                // then lets the move replace the target.
                if (PathHelper is Win32Path)
                {
                    if (((Win32Path)PathHelper).GetExists(PathHelper.GetAbsolutePath(path)))
                    {
                        // Casting the uint to int keeps the same bits, which gives the negative
                        // HRESULT that ThrowExceptionForHR maps to an exception.
                        uint err = 0x800700B7; // HRESULT for ERROR_ALREADY_EXISTS
                        Marshal.ThrowExceptionForHR((int)err);
                    }
                }
                else if (PathHelper is Win32UncPath && ((Win32UncPath)PathHelper).GetExists(PathHelper.GetAbsolutePath(path)))
                {
                    uint err = 0x800700B7; // HRESULT for ERROR_ALREADY_EXISTS
                    Marshal.ThrowExceptionForHR((int)err);
                }
            }

            // The timestamp is written before the move, on the current path, so it is already
            // changed if MoveFileEx then fails.
            if (modifiedTimeUTC != null)
            {
                LastWriteTimeUTC = (DateTime)modifiedTimeUTC;
            }

            if (!WinApi.MoveFileEx(this.FullName, this.PathHelper.GetAbsolutePath(path), (WinApi.MoveFileFlags.MOVEFILE_COPY_ALLOWED | WinApi.MoveFileFlags.MOVEFILE_REPLACE_EXISTING | WinApi.MoveFileFlags.MOVEFILE_WRITE_THROUGH)))
            {
                Marshal.ThrowExceptionForHR(WinApi.GetHRForLastWin32Error());
            }
        }

        /// <summary>
        /// Returns a list of all files under this folder. If you want to kick off reading, but don't want to start
        /// an actual enumeration yet, use ItemsFromCursor(null)
        /// </summary>
        public IItems2<IItem> ItemsFromCursor(string cursor = null, FilterBy by = FilterBy.FilesAndFolders, string find = "*")
        {
            // Nothing is enumerated here. The cursor is only stored on the returned object.
            return new Win32Items2(this, by, find)
            {
                Cursor = cursor
            };
        }

        /// <summary>
        /// Returns a list of all files under this folder
        /// </summary>
        public IItems<IItem> Items(FilterBy by = FilterBy.FilesAndFolders, string find = "*")
        {
            // A new Win32Items is built on every call, and its find handle opens only on the first
            // MoveNext.
            return new Win32Items(this, by, find);

        }
        /// <summary>
        /// Returns a list of all files under this folder
        /// </summary>
        public Task<IItems<IItem>> ItemsAsync(CancellationToken cancellationToken, FilterBy by = FilterBy.FilesAndFolders, string find = "*")
        {
            // The task only builds the Win32Items. The directory is read later, when the result is
            // enumerated.
            return Task.Factory.StartNew(() =>
            {
                return asyncItems(this, by, find);
            }, cancellationToken);
        }

        public bool CursorSupported { get { return false; } }

        /// <summary>
        /// Null and empty names both throw NullReferenceException. A trailing separator is added
        /// unless the name already ends with '\' or '/', so "Logs" becomes "Logs\" and "Logs/"
        /// stays as it is. Name is then taken from the path with its trailing separators trimmed,
        /// so the last segment is used as the name.
        /// </summary>
        public Win32Folder(string name, IFolder parent)
        {
            if (parent == null)
            {
                throw new NullReferenceException("IFolder parent cannot be null.");
            }

            if (name == null)
            {
                throw new NullReferenceException("File name cannot be null.");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new NullReferenceException("File name not specified.");
            }

            if (!string.IsNullOrEmpty(name))
            {
                // fix up path for subsequent combining
                if (!name.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    if (!name.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                    {
                        name += Path.DirectorySeparatorChar;
                    }
                }
            }

            this.Session = parent.Session;
            this.TransportPath = this.PathHelper.Combine(parent.TransportPath, name, '\\');
            this.FullName = this.PathHelper.GetAbsolutePath(this.TransportPath);
            this.Name = this.PathHelper.GetFileName(this.TransportPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

            InitFolderTransportName();
        }

        /// <summary>
        /// Built from FindFirstFile or FindNextFile data. cFileName has no trailing separator, so
        /// one is appended after combining. Attributes and times are copied from the data, but size
        /// is not.
        /// </summary>
        public Win32Folder(IFolder parent, WinApi.WIN32_FIND_DATA data)
        {
            if (parent == null)
            {
                throw new NullReferenceException("IFolder parent cannot be null.");
            }

            this.Session = parent.Session;
            this.TransportPath = this.PathHelper.Combine(parent.TransportPath, data.cFileName, '\\');
            if (!this.TransportPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                if (!this.TransportPath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                {
                    this.TransportPath += Path.DirectorySeparatorChar;
                }
            }
            this.FullName = this.PathHelper.GetAbsolutePath(this.TransportPath);
            this.Name = this.PathHelper.GetFileName(this.TransportPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

            InitFolderTransportName();
            _attributes = data.dwFileAttributes;
            _creationTimeUTC = WinApi.DateFromFileTime(data.ftCreationTime);
            _lastAccessTimeUTC = WinApi.DateFromFileTime(data.ftLastAccessTime);
            _lastWriteTimeUTC = WinApi.DateFromFileTime(data.ftLastWriteTime);
        }

        /// <summary>
        /// Only a rooted path is accepted, and anything else throws FileNotFoundException. Unlike
        /// the other constructors, this one keeps the path exactly as given, without appending a
        /// separator.
        /// </summary>
        public Win32Folder(string path, ISession session)
        {
            if (session == null)
            {
                throw new NullReferenceException("ISession session cannot be null.");
            }

            this.Session = session;

            // only create an instance that has a rooted name (i.e. is a root format)
            if (!this.PathHelper.IsRooted(path))
            {
                throw new FileNotFoundException(path);
            }

            this.TransportPath = path;
            this.Name = this.PathHelper.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

            InitFolderTransportName();

            this.FullName = this.PathHelper.GetAbsolutePath(TransportPath);
        }
        /// <summary>
        /// Sets only the session, and leaves TransportPath, FullName and Name unassigned.
        /// </summary>
        public Win32Folder(ISession session)
        {
            if (session == null)
            {
                throw new NullReferenceException("ISession session cannot be null.");
            }

            this.Session = session;
        }

        /// <summary>
        /// Builds the child object without touching the disk. The constructor validates the name.
        /// </summary>
        public virtual IFile File(string name)
        {
            return new Win32File(name, this);
        }

        public virtual IFolder Folder(string name)
        {
            return new Win32Folder(name, this);
        }

        /// <summary>
        /// The same construction as Items, kept in a static delegate for the ItemsAsync task.
        /// </summary>
        private static Func<IFolder, FilterBy, string, IItems<IItem>> asyncItems = (folder, by, find) =>
        {
            return new Win32Items(folder, by, find);
        };
    }
}
