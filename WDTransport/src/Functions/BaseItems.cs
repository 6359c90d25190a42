namespace WDTransport.Functions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    /// <summary>
    /// The base of a folder listing: the listing is its own enumerator, and <see cref="Item"/> holds
    /// the current match.
    /// </summary>
    public abstract class BaseItems : IItems<IItem>
    {
        #region PROPERTIES

        /// <summary>The folder being listed</summary>
        protected IFolder Folder { get; set; }

        /// <summary>The kinds of items to list</summary>
        protected FilterBy FilterBy { get; set; }

        /// <summary>The name pattern, made from the wildcards of the find string (case is ignored)</summary>
        protected Regex Pattern { get; set; }

        /// <summary>The current item</summary>
        protected IItem Item { get; set; }

        /// <summary>Whether the listing was disposed</summary>
        protected bool Disposed { get; set; }

        public IItem Current
        {
            get { return Item; }
        }

        object IEnumerator.Current
        {
            get { return Item; }
        }

        #endregion PROPERTIES

        #region PROTECTED METHODS

        /// <summary>
        /// Set the folder, the filter and the pattern; "*" matches every name and "?" any one character.
        /// </summary>
        protected void Init(IFolder folder, FilterBy by, string find)
        {
            Folder = folder;
            FilterBy = by;
            string pattern = Regex.Escape(string.IsNullOrEmpty(find) ? "*" : find).Replace(@"\*", ".*").Replace(@"\?", ".");
            Pattern = new Regex("^" + pattern + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        protected abstract IItem CreateFolderItem(string name);

        protected abstract IItem CreateFileItem(string name, ulong size);

        /// <summary>
        /// Sets <see cref="Item"/> to the entry when its name fits the pattern and its kind the
        /// filter; "." and ".." never match.
        /// </summary>
        protected virtual bool MatchFilter(string name, bool isFolder, ulong bytes)
        {
            Item = null;
            if (name.Equals(".") || name.Equals("..") || !Pattern.IsMatch(name))
            {
                return false;
            }
            if (isFolder && (FilterBy & FilterBy.Folders) == FilterBy.Folders)
            {
                Item = CreateFolderItem(name);
            }
            else if (!isFolder && (FilterBy & FilterBy.Files) == FilterBy.Files)
            {
                Item = CreateFileItem(name, bytes);
            }
            return Item != null;
        }

        protected virtual void Dispose(bool disposing)
        {
            Disposed = true;
        }

        #endregion PROTECTED METHODS

        #region PUBLIC METHODS

        public abstract bool MoveNext();

        public abstract void Reset();

        public IEnumerator<IItem> GetEnumerator()
        {
            return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this;
        }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion PUBLIC METHODS
    }
}
