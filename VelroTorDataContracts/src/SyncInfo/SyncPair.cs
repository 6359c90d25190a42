/*
 * Serializable pairing of a local folder with a remote folder, plus a flag for whether deletes are
 * allowed and a last-sync string. Each of the three path setters appends the separator character
 * that StringUtils.DirectorySeparatorChar returns for the value, unless the value already ends
 * with it, so stored paths end in a separator. LocalName and RemoteName then trim trailing slashes
 * to get the last folder name. Every setter raises PropertyChanged with its own property name, so
 * bound views refresh.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using WDUtilities;
using System.ComponentModel;

namespace VelroTorDataContracts.SyncInfo
{
    /// <summary>
    /// Represents a sync pair container
    /// </summary>
    [DataContract]
    public class SyncPair : ISyncPair, INotifyPropertyChanged
    {
        #region protected vars
        protected String _localDisplayPath;
        protected String _localPath;
        protected String _remotePath;
        protected Boolean _canDelete;
        protected String _lastSynced;
        #endregion  // protected vars

        #region properties
        [DataMember]
        public String LocalDisplayPath
        {
            // Deserialization also goes through this setter, so values read back get the same
            // trailing separator and raise the same change event.
            set
            {
                // ensure dir separator at end
                char dirSep = StringUtils.DirectorySeparatorChar(value);
                // For example, if the separator returned is a backslash, C:\Docs becomes C:\Docs\
                // and C:\Docs\ stays as it is, so setting the same path again never adds a second
                // separator.
                _localDisplayPath = value.EndsWith(dirSep.ToString()) ? value : value + dirSep;
                this.OnPropertyChanged("LocalDisplayPath");
            }
            get { return _localDisplayPath; }
        }
        [DataMember]
        public String LocalPath
        {
            set 
            {
                // ensure dir separator at end
                char dirSep = StringUtils.DirectorySeparatorChar(value);
                _localPath = value.EndsWith(dirSep.ToString()) ? value : value + dirSep;
                this.OnPropertyChanged("LocalPath");
            }
            get { return _localPath; }
        }
        /// <summary>
        /// This is just a relative, localized display name of the local path
        /// </summary>
        public String LocalName 
        {
            get
            {
                // Both slash kinds are trimmed first because Path.GetFileName returns an empty
                // string for a path that ends in a separator; for C:\Docs\ the result is Docs. A
                // null or empty path is returned unchanged.
                return !String.IsNullOrEmpty(LocalPath) ? Path.GetFileName(LocalPath.TrimEnd(new char[] { '\\', '/' })) : LocalPath;
            }
        }
        [DataMember]
        public String RemotePath 
        {
            set
            {
                // ensure dir separator at end
                char dirSep = StringUtils.DirectorySeparatorChar(value);
                _remotePath = value.EndsWith(dirSep.ToString()) ? value : value + dirSep;
                this.OnPropertyChanged("RemotePath");
            }
            get { return _remotePath; }
        }
        /// <summary>
        /// Like LocalName, this has no DataMember, so it is not serialized and is always recomputed
        /// from RemotePath.
        /// </summary>
        public String RemoteName 
        {
            get
            {
                // On Windows, Path.GetFileName treats both slash kinds as separators, so
                // share/Photos/ yields Photos after trimming.
                return !String.IsNullOrEmpty(RemotePath) ? Path.GetFileName(RemotePath.TrimEnd(new char[] { '\\', '/' })) : RemotePath;
            }
        }
        [DataMember]
        public Boolean CanDelete 
        {
            get { return _canDelete; }
            set
            {
                _canDelete = value;
                this.OnPropertyChanged("CanDelete");
            }
        }
        [DataMember]
        public String LastSynced
        {
            get { return _lastSynced; }
            set
            {
                _lastSynced = value;
                this.OnPropertyChanged("LastSynced");
            }
        }
        #endregion  // properties

        #region PropertyChanged handling
        /// <summary>
        /// This event fires when properties are modified
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set accessor of each property.  
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the event to a local first means a handler removed on another thread between
            // the null check and the call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
                handler(this, args);
            }
        }
        #endregion
    }
}
