namespace WDTransport.Functions
{
    using System;
    using WDTransport.Factories;

    /// <summary>
    /// The base of the files and folders of a transport: what every transport keeps alike.
    /// </summary>
    public abstract class BaseItem : IItem
    {
        #region PROPERTIES

        public abstract string TransportPath { get; protected set; }
        public abstract string FullName { get; protected set; }
        public abstract string Name { get; protected set; }
        public abstract ISession Session { get; protected set; }

        /// <summary>
        /// The root folder; set by the transport that knows it.
        /// </summary>
        public virtual IFolder Root { get; protected set; }

        /// <summary>
        /// The folder above this item's transport path, from the session's folder; null for a root.
        /// </summary>
        public virtual IFolder Parent
        {
            get
            {
                string path = TransportPath.TrimEnd('\\', '/');
                int index = path.LastIndexOfAny(new[] { '\\', '/' });
                if (index < 0)
                {
                    return null;
                }
                return Session.Folder.Folder(path.Substring(0, index + 1));
            }
        }

        /// <summary>
        /// The name in the transport's own form.
        /// </summary>
        public virtual string TransportName
        {
            get { return Name; }
        }

        /// <summary>
        /// The transport path as the path helper shows it to the user.
        /// </summary>
        public virtual string FriendlyPath
        {
            get { return PathHelper.GetFriendlyPath(TransportPath); }
        }

        public virtual IPath PathHelper
        {
            get { return Session.PathHelper; }
        }

        /// <summary>
        /// The session's blacklist decides; without one the <see cref="BlacklistFactory"/> does.
        /// </summary>
        public virtual bool IsBlacklisted
        {
            get
            {
                IBlacklist blacklist = Session.Blacklist;
                return blacklist != null ? blacklist.IsBlacklisted(FullName) : BlacklistFactory.IsBlacklisted(FullName);
            }
        }

        public abstract bool Exists { get; set; }
        public abstract byte[] AccessControl { get; set; }
        public abstract ulong Size { get; set; }
        public abstract ItemAttributes Attributes { get; set; }
        public abstract DateTime CreationTimeUTC { get; set; }
        public abstract DateTime LastAccessTimeUTC { get; set; }
        public abstract DateTime LastWriteTimeUTC { get; set; }

        #endregion PROPERTIES

        #region PUBLIC METHODS

        public abstract void Delete();

        public abstract void Move(string path, bool overwrite, DateTime? modifiedTimeUTC = null);

        public virtual void Dispose()
        {
        }

        #endregion PUBLIC METHODS
    }
}
