/*
 * Tracks the state of a sync status menu entry: a newest-first list of recently changed items, an
 * expanded flag, and nullable upload progress and maximum values. PushRecentlyChanged adds entries
 * at the front and trims to RecentlyChangedMax, and RemoveRecentlyDeleted drops entries whose
 * string parameter names a file that no longer exists. Every read or rewrite of the list happens
 * under a lock on the list itself, and the change notification is raised only after that lock is
 * released.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WDMenu.Functions;

namespace DorraTia
{
    public class SyncMenuStatus : WDMenu.Functions.MenuOption, IMenuStatus
    {
        private short _recentlyChangedMax;
        private List<IRecentlyChanged> _recentlyChanged;

        private bool _isExpanded;
        // Current upload progress
        private long? _progress;

        // Max upload progress
        private long? _progressMax;


        public SyncMenuStatus(string text, IEnumerable<IMenuItem> children = null)
            : base(text, children, null)
        {
            _recentlyChanged = new List<IRecentlyChanged>();
            IsExpanded = true;
            // The list starts showing up to three items.
            _recentlyChangedMax = 3;
        }

        public short RecentlyChangedMax
        {
            get
            {
                return _recentlyChangedMax;
            }
            set
            {
                // Clamps to 0..20, so 25 becomes 20 and -3 becomes 0; the stored list is not
                // trimmed here, only the getter's view and the next push.
                _recentlyChangedMax = Math.Min(Math.Max((short)0, value), (short)20);

                // Need to update recentlychanged list as well
                DispatcherNotifyPropertyChanged(() => RecentlyChangedMax);
                DispatcherNotifyPropertyChanged(() => RecentlyChanged);
            }
        }

        public IEnumerable<IRecentlyChanged> RecentlyChanged
        {
            get
            {
                // Returns an array copy so callers can enumerate without holding the lock while
                // other threads push or remove.
                lock (_recentlyChanged)
                {
                    // Only return subset
                    return _recentlyChanged.Take(RecentlyChangedMax).ToArray();
                }
            }
        }

        public void PushRecentlyChanged(IRecentlyChanged item)
        {
            lock (_recentlyChanged)
            {
                // A duplicate parameter, compared case-insensitively when both are strings, is
                // ignored outright: the existing entry is not moved to the front.
                if (_recentlyChanged.Any(x => StringComparer.CurrentCultureIgnoreCase.Equals(x.CommandOpenParameter, item.CommandOpenParameter)))
                {
                    return;
                }
                _recentlyChanged.Insert(0, item);

                // Limit size
                while (_recentlyChanged.Count > this.RecentlyChangedMax)
                {
                    // Drops the oldest entries from the end; with a maximum of 3 and three items,
                    // a fourth push removes the old last one.
                    _recentlyChanged.RemoveAt(_recentlyChanged.Count - 1);
                }
            }

            DispatcherNotifyPropertyChanged(() => RecentlyChanged);
        }

        private bool Exists(IRecentlyChanged item)
        {
            bool exists = true;
            // Entries whose parameter is not a string, or is empty, always count as existing and
            // are kept.
            if (!string.IsNullOrEmpty(item.CommandOpenParameter as string))
            {
                exists = File.Exists(item.CommandOpenParameter as string);
            }
            return exists;
        }

        /// <summary>
        /// Like PushRecentlyChanged, this reads and rebuilds the list under the lock on it.
        /// </summary>
        public void RemoveRecentlyDeleted()
        {
            // delete all values which do not exist in the file system.
            var equalityComparer = new RecentlyChangedEqualityComparer();

            // Except yields distinct elements, so entries equal under the comparer also collapse
            // to one when the list is rebuilt.
            lock (_recentlyChanged)
            {
                // look at the items which do not exist in the file system
                var notExist = _recentlyChanged.Where(x => !Exists(x)).ToArray();

                // Delete those items
                var final = _recentlyChanged.Except(notExist, equalityComparer).ToArray();

                // The list is refilled in place because the same instance is the lock object.
                _recentlyChanged.Clear();
                _recentlyChanged.AddRange(final);
            }

            DispatcherNotifyPropertyChanged(() => RecentlyChanged);
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                NotifyPropertyChanged(() => IsExpanded);
            }
        }

        // Current upload progress
        public long? Progress
        {
            set
            {
                this._progress = value;
                NotifyPropertyChanged(() => Progress);
            }
            get
            {
                return this._progress;
            }
        }

        // Max upload progress
        public long? ProgressMax
        {
            set
            {
                this._progressMax = value;
                NotifyPropertyChanged(() => ProgressMax);
            }
            get
            {
                return this._progressMax;
            }
        }


        protected class RecentlyChangedEqualityComparer : IEqualityComparer<IRecentlyChanged>
        {
            public bool Equals(IRecentlyChanged x, IRecentlyChanged y)
            {
                // The comparison key is the parameter when it is a string, otherwise the display
                // text.
                string xStr = x.CommandOpenParameter is string ? x.CommandOpenParameter as string : x.Text;
                string yStr = y.CommandOpenParameter is string ? y.CommandOpenParameter as string : y.Text;

                return xStr.Equals(yStr, StringComparison.InvariantCultureIgnoreCase);
            }

            public int GetHashCode(IRecentlyChanged x)
            {
                string xStr = x.CommandOpenParameter is string ? x.CommandOpenParameter as string : x.Text;

                return xStr.GetHashCode();
            }
        }
    }
}
