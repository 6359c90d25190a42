/*
 * Represents one journal row as an IItem carrying only a name, a size, a last write time and a
 * directory or normal attribute. JournalEntries creates one per row with CreateItem, and the other
 * settable properties keep their defaults unless a caller assigns them.
 */
using System;
using System.Text;
using System.Data;
using WDUtilities;
using WDTransport.Functions;

namespace WDManifest
{
    // A generic directory or file item
    public class JournalItem : IItem
    {
        /// <summary>
        /// Reads columns by position, in the JournalEntries query order: 0 name, 1 size, 2
        /// modified, 3 directory flag. Size and time are reinterpreted without overflow checks, so
        /// a stored size of -1 becomes 18446744073709551615, and a stored time of -1 becomes
        /// 4294967295 before the PosixDateTime conversion. A true flag yields Directory attributes
        /// and false yields Normal.
        /// </summary>
        static public JournalItem CreateItem(IDataReader reader)
        {
            return new JournalItem()
            {
                Name = reader.GetString(0), Size = unchecked((ulong)reader.GetInt64(1)), 
                LastWriteTimeUTC = (DateTime)new PosixDateTime(unchecked((uint)reader.GetInt32(2))),
                Attributes = reader.GetBoolean(3) ? ItemAttributes.Directory : ItemAttributes.Normal
            };
        }

        public override string ToString()
        {
            return Name;
        }

        public bool? UseSnapshot
        {
            get;
            set;
        }

        public bool Exists
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public bool IsBlacklisted
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public IPath PathHelper
        {
            get { throw new NotImplementedException(); }
        }

        public string TransportPath
        {
            get { throw new NotImplementedException(); }
        }

        public string TransportName
        {
            get { throw new NotImplementedException(); }
        }

        public string FriendlyPath
        {
            get { throw new NotImplementedException(); }
        }

        public String FullName
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The setter is private, so Name is set only through CreateItem and callers cannot rename
        /// an item.
        /// </summary>
        public String Name
        {
            get;
            private set;
        }

        public IFolder Root
        {
            get { throw new NotImplementedException(); }
        }

        public IFolder Parent
        {
            get { throw new NotImplementedException(); }
        }

        public WDTransport.Factories.ISession Session
        {
            get { throw new NotImplementedException(); }
        }

        public Byte[] AccessControl
        {
            get;
            set;
        }

        public ulong Size
        {
            get;
            set;
        }

        public ItemAttributes Attributes
        {
            get;
            set;
        }

        public DateTime CreationTimeUTC
        {
            get;
            set;
        }

        public DateTime LastAccessTimeUTC
        {
            get;
            set;
        }

        public DateTime LastWriteTimeUTC
        {
            get;
            set;
        }

        public void Delete()
        {
            throw new NotImplementedException();
        }

        public void Move(string path, bool overwrite, DateTime? modifiedTimeUTC = default(DateTime?))
        {
            throw new NotImplementedException();
        }

        public Boolean Recycle()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Matches by name only, ignoring case under the current culture; size, times and
        /// attributes are not compared. A null other throws when its Name is read.
        /// </summary>
        public bool Equals(IItem other)
        {
            return String.Equals(Name, other.Name, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Holds no resources, so disposal does nothing.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
