namespace WDTransport.Orion
{
    using System;
    using WDOrionAPI.Concrete;
    using WDTransport.Factories;
    using WDTransport.Functions;
    using WDTransport.Orion.Providers;

    /// <summary>
    /// What files and folders of the device share: the path, and the device's record of the item,
    /// read when first needed (or taken from the listing that found it) and read again after a
    /// change. The device keeps the last write time only; the other times read as that one.
    /// </summary>
    public abstract class OrionItem : BaseItem
    {
        private MetaDirectoryInfo _info;

        protected OrionItem(OrionSession session, string path, MetaDirectoryInfo info)
        {
            Session = session;
            TransportPath = path;
            FullName = path;
            Name = session.PathHelper.GetFileName(path.TrimEnd('\\', '/'));
            _info = info;
        }

        #region PROPERTIES

        public override string TransportPath { get; protected set; }
        public override string FullName { get; protected set; }
        public override string Name { get; protected set; }
        public override ISession Session { get; protected set; }

        protected abstract bool IsFolder { get; }

        /// <summary> The path on the device, "/share/a". </summary>
        protected string DevicePath
        {
            get { return PathHelper.GetAbsolutePath(TransportPath); }
        }

        protected OrionProvider Provider
        {
            get { return ((OrionSession)Session).Provider; }
        }

        /// <summary> The device's record; NotFoundException when the item is not there. </summary>
        protected MetaDirectoryInfo Info
        {
            get
            {
                if (_info == null)
                {
                    _info = Provider.Stat(DevicePath, IsFolder);
                    if (_info == null)
                    {
                        throw new WDTransport.Extensions.NotFoundException();
                    }
                }
                return _info;
            }
        }

        /// <summary> Asked of the device each time. </summary>
        public override bool Exists
        {
            get
            {
                _info = Provider.Stat(DevicePath, IsFolder);
                return _info != null;
            }
            set { throw new NotSupportedException(); }
        }

        public override byte[] AccessControl
        {
            get { return null; }
            set { throw new NotSupportedException(); }
        }

        public override ulong Size
        {
            get
            {
                var file = Info as MetaFileInfo;
                return file == null ? 0 : file.Size;
            }
            set { throw new NotSupportedException(); }
        }

        public override ItemAttributes Attributes
        {
            get { return IsFolder ? ItemAttributes.Directory : ItemAttributes.Normal; }
            set { throw new NotSupportedException(); }
        }

        public override DateTime CreationTimeUTC
        {
            get { return Info.Created; }
            set { throw new NotSupportedException(); }
        }

        public override DateTime LastAccessTimeUTC
        {
            get { return Info.Modified; }
            set { throw new NotSupportedException(); }
        }

        public override DateTime LastWriteTimeUTC
        {
            get { return Info.Modified; }
            set
            {
                Provider.SetModified(DevicePath, value);
                Changed();
            }
        }

        #endregion PROPERTIES

        #region PUBLIC METHODS

        public override void Delete()
        {
            Provider.Delete(DevicePath);
            Changed();
        }

        /// <summary> Moves to path (a whole transport path); the time, when given, is set first and travels along. </summary>
        public override void Move(string path, bool overwrite, DateTime? modifiedTimeUTC = null)
        {
            if (modifiedTimeUTC != null)
            {
                LastWriteTimeUTC = (DateTime)modifiedTimeUTC;
            }
            Provider.Move(DevicePath, PathHelper.GetAbsolutePath(path), overwrite);
            Changed();
        }

        public override string ToString()
        {
            return TransportPath;
        }

        #endregion PUBLIC METHODS

        /// <summary> Forgets the device's record, so the next read asks again. </summary>
        protected void Changed()
        {
            _info = null;
        }
    }
}
