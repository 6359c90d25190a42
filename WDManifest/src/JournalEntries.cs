/*
 * Streams the items recorded under one journal directory as IItem objects, sorted by name. The
 * constructor binds the directory ID and runs the query at once. Each MoveNext then reads the next
 * row and turns it into a JournalItem through CreateItem. The object is its own enumerator, so
 * every foreach over it shares one reader and one position, and Reset reruns the query to start
 * again. It holds an open reader until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.SQLite;
using WDTransport.Functions;

namespace WDManifest
{
    public class JournalEntries : IJournalEntries
    {
        public JournalEntries(SQLiteConnection connection, Int64 directoryID)
        {
            // Works on a clone of the caller's connection, which Dispose releases along with the
            // command and the reader.
            Connection = connection.Clone() as SQLiteConnection;
            Command = Connection.CreateCommand();
            Command.CommandText = "SELECT [Name], [Size], [Modified], [IsDirectory] FROM JournalDirectoryItems WHERE JournalDirectoryItems.JournalDirectoryID = @JournalDirectoryID ORDER BY [Name];";
            Command.AddInt64Param("@JournalDirectoryID");
            Command.Prepare();
            // The value is set after Prepare and stays fixed for this instance; Reset reuses it.
            Command.Parameters["@JournalDirectoryID"].Value = directoryID;
            this.Reset();
        }

        #region Private Members

        private IItem Item { get; set; }
        private SQLiteConnection Connection { get; set; }
        private SQLiteCommand Command { get; set; }
        private SQLiteDataReader Reader { get; set; }

        #endregion


        IItem IEnumerator<IItem>.Current
        {
            get { return Item; }
        }

        object IEnumerator.Current
        {
            get { return (this as IEnumerator<IItem>).Current; }
        }

        [System.Runtime.InteropServices.DispId(-4)]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IEnumerator<IItem> GetEnumerator()
        {
            return this;
        }

        public bool MoveNext()
        {
            Boolean hasMoreData = Reader.Read();
            if (hasMoreData == true)
            {
                // Item keeps its last value once Read returns false, and it is null before the
                // first MoveNext.
                Item = JournalItem.CreateItem(Reader);
            }
            return hasMoreData;
        }

        public void Reset()
        {
            if (Reader != null)
            {
                Reader.Close();
                Reader.Dispose();
                Reader = null;
            }
            Reader = Command.ExecuteReader();
        }

        /// <summary>
        /// The reader, the command and the cloned connection are released.
        /// </summary>
        public void Dispose()
        {
            if (Reader != null)
            {
                Reader.Close();
                Reader.Dispose();
                Reader = null;
            }
            if (Command != null)
            {
                Command.Dispose();
                Command = null;
            }
            if (Connection != null)
            {
                Connection.Dispose();
                Connection = null;
            }
        }
    }
}
