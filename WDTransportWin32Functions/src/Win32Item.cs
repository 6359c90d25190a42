namespace WDTransportWin32.Functions
{
    using System;
    using System.IO;
    using WDTransport.Factories;
    using WDTransport.Functions;

    /// <summary>
    /// Contains what files and folders on the Windows file system share. An item made from find
    /// data keeps the values of that listing; an item made by name reads the file system on each
    /// call.
    /// </summary>
    public abstract class Win32Item : BaseItem
    {
        #region FIELDS

        protected ItemAttributes? _attributes;
        protected DateTime? _creationTimeUTC;
        protected DateTime? _lastAccessTimeUTC;
        protected DateTime? _lastWriteTimeUTC;
        protected ulong? _size;
        private string _transportName;
        private IFolder _root;

        #endregion FIELDS

        #region PROPERTIES

        public override string TransportPath { get; protected set; }
        public override string FullName { get; protected set; }
        public override string Name { get; protected set; }
        public override ISession Session { get; protected set; }

        /// <summary>
        /// A folder's name ends with a separator (see <see cref="InitFolderTransportName"/>).
        /// </summary>
        public override string TransportName
        {
            get { return _transportName ?? Name; }
        }

        /// <summary>
        /// The folder of the root of this item's volume, built on the first read.
        /// </summary>
        public override IFolder Root
        {
            get
            {
                if (_root == null)
                {
                    string path = PathHelper.GetPathRoot(TransportPath);
                    if (!string.IsNullOrEmpty(path))
                    {
                        _root = new Win32Folder(path, Session);
                    }
                }
                return _root;
            }
            protected set
            {
                _root = value;
            }
        }

        /// <summary>
        /// Whether a folder (for a folder) or a file (for a file) is at the path.
        /// </summary>
        public override bool Exists
        {
            get { return this is IFolder ? Directory.Exists(FullName) : File.Exists(FullName); }
            set { throw new NotSupportedException(); }
        }

        public override byte[] AccessControl
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// The length of a file; 0 for a folder.
        /// </summary>
        public override ulong Size
        {
            get { return _size ?? (this is IFolder ? 0UL : (ulong)new FileInfo(FullName).Length); }
            set { throw new NotSupportedException(); }
        }

        public override ItemAttributes Attributes
        {
            get { return _attributes ?? (ItemAttributes)File.GetAttributes(FullName); }
            set
            {
                File.SetAttributes(FullName, (FileAttributes)value);
                _attributes = value;
            }
        }

        public override DateTime CreationTimeUTC
        {
            get { return _creationTimeUTC ?? File.GetCreationTimeUtc(FullName); }
            set
            {
                SetTime(File.SetCreationTimeUtc, Directory.SetCreationTimeUtc, value);
                _creationTimeUTC = value;
            }
        }

        public override DateTime LastAccessTimeUTC
        {
            get { return _lastAccessTimeUTC ?? File.GetLastAccessTimeUtc(FullName); }
            set
            {
                SetTime(File.SetLastAccessTimeUtc, Directory.SetLastAccessTimeUtc, value);
                _lastAccessTimeUTC = value;
            }
        }

        public override DateTime LastWriteTimeUTC
        {
            get { return _lastWriteTimeUTC ?? File.GetLastWriteTimeUtc(FullName); }
            set
            {
                SetTime(File.SetLastWriteTimeUtc, Directory.SetLastWriteTimeUtc, value);
                _lastWriteTimeUTC = value;
            }
        }

        #endregion PROPERTIES

        #region PROTECTED METHODS

        /// <summary>
        /// Gives a folder its transport name: its name and a separator.
        /// </summary>
        protected void InitFolderTransportName()
        {
            _transportName = Name + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Sets one of the item's times with the file's or the folder's setter.
        /// </summary>
        private void SetTime(Action<string, DateTime> setFileTime, Action<string, DateTime> setFolderTime, DateTime value)
        {
            (this is IFolder ? setFolderTime : setFileTime)(FullName, value);
        }

        #endregion PROTECTED METHODS

        public override string ToString()
        {
            return TransportPath;
        }
    }
}
