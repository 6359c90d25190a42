using System;
using System.Collections.Generic;
using WDTransport.Functions;

namespace WDManifest
{
    public interface IFileManifest : IManifest
    {
        /// <summary>
        /// Add the pair.
        /// </summary>
        /// <param name="left">Syncing local path</param>
        /// <param name="right">Syncing remote path</param>
        /// <returns>The record ID of the pair</returns>
        long AddPair(string left, string right);

        /// <summary>
        /// Delete the pair. Any ToDo(s) associated with the pair will also be deleted.
        /// </summary>
        /// <param name="left">Syncing local path</param>
        /// <param name="right">Syncing remote path</param>
        /// <returns>True if everything went well</returns>
        bool DeletePair(string left, string right);

        /// <summary>
        /// Lookup pair ID for a given left and right.
        /// </summary>
        /// <param name="left">Syncing local path</param>
        /// <param name="right">Syncing remote path</param>
        /// <param name="pairID">Matching pair ID</param>
        /// <returns>True if a matching pair was found</returns>
        bool GetPairID(string left, string right, out long pairID);

        /// <summary>
        /// Get the pair for a given ID.
        /// </summary>
        /// <param name="pairID"></param>
        /// <returns></returns>
        bool GetPair(long pairID, ref string left, ref string right);

        /// <summary>
        /// Get all the pairs.
        /// </summary>
        /// <returns></returns>
        IEnumerable<Tuple<string, string>> GetPairs();

        /// <summary>
        /// Get the total number for pairs. If this ever approaches SQLITE_MAX_INT test
        /// and test some more when using the returned huge value.
        /// </summary>
        /// <see cref="SQLiteCommandExtensions.GetInt32()"/>
        /// <see cref="SQLiteCommandExtensions.GetInt64()"/>
        /// <see cref="http://www.sqlite.org/limits.html"/> ...under "Maximum Number Of Rows In A Table"
        /// <returns>Matching pairs, otherwise 0</returns>
        int GetTotalPairs();

        /// <summary>
        /// Get the JournalDirectory ID given an enumeration of directory specific tokens.
        /// The tokens exclude any pair tokens.
        /// </summary>
        /// <param name="tokens">Enumerator of directory specific tokens</param>
        /// <returns>JournalDirectory ID; missing JournalDirectories are created, and no tokens give -1</returns>
        Int64 GetJournalDirectoryID(IEnumerable<string> tokens);

        /// <summary>
        /// Delete all the JournalDirectoryItems given a JournalDirectory ID. In other words, after a pair is deleted
        /// on the repository side we need to delete / purge the local copy of the repository files / folders and all references within.
        /// </summary>
        /// <param name="journalDirectoryID">JournalDirectory ID</param>
        void DeleteJournalItems(Int64 journalDirectoryID);

        /// <summary>
        /// Add or Update the JournalDirectory items. At times we will follow the contract locked in the WDTransport.Functions.IItem
        /// interface, however this method is mostly a slimmed down version closely aligned with the JournalDirectory table.
        /// 
        /// The full IItem contract we may want to add some of IItem to the JournalDirectory table (e.g. Hidden and/or System)
        ///     bool Exists { get; set; }
        ///     string Path { get; }
        ///     string Name { get; }
        ///     IFolder Root { get; }
        ///     IFolder Parent { get; }
        ///     byte[] AccessControl { get; set; }
        ///     ulong Size { get; set; }
        ///     ItemAttributes Attributes { get; set; }
        ///     DateTime CreationTimeUTC { get; set; }
        ///     DateTime LastAccessTimeUTC { get; set; }
        ///     DateTime LastWriteTimeUTC { get; set; }
        /// </summary>
        /// <param name="pairID">Pair ID. Cannot be -1</param>
        /// <param name="name">File or Directory name.</param>
        /// <param name="size">File size in bytes or the folder child cnt</param>
        /// <param name="modified">Last modified time</param>
        /// <param name="isDirectory">True if the JournalDirectoryItem is a directory.</param>
        /// <param name="parentID">The root / metadata file will not have a parent (-1)</param>
        void SetJournalItem(Int64 pairID, String name, Int64 size, UInt32 modified, Boolean isDirectory, Int64 parentID = -1);

        /// <summary>
        /// Delete a JournalItem. If the JournalItem is a file no cascading deletes occur. If the JournalItem is a directory all
        /// children too will be deleted.
        /// </summary>
        Boolean DeleteJournalItem(Int64 pairID, String name, Int64 parentID = -1);

        /// <summary>
        /// Removes the stored cursor for the path.
        /// </summary>
        void DelCursor(String path);

        /// <summary>
        /// Save or update the WebDav cursor associated with the javascript path of the open folder. 
        /// </summary>
        /// <param name="path">Forward slash delimited path (javascript friendly).</param>
        /// <param name="cursor">Remote folder cursor, JSON string</param>
        void SetCursor(String path, String cursor, String filesHash, String foldersHash);

        /// <summary>
        /// Get the WebDav cursor associated with the remote path of the open folder.
        /// </summary>
        /// <param name="path">Windows specific forward slash delimited path.</param>
        /// <param name="cursor">Remote folder cursor, or null if the pair does not exist.</param>
        Boolean GetCursor(String path, ref String cursor, ref String filesHash, ref String foldersHash);

        /// <summary>
        /// Get the directory ID that matches the given tokens
        /// </summary>
        /// <param name="tokens">Directory tokens. Pair tokens should not be included in the list</param>
        /// <returns>The directory ID associated with the directory tokens</returns>
        Int64 GetDirectoryID(IEnumerable<String> tokens);

        /// <summary>
        /// Reverse lookup a directory given a directory ID.
        /// </summary>
        /// <param name="id">Directory ID</param>
        /// <returns>Identified directory</returns>
        String GetDirectory(Int64 id);

        /// <summary>
        /// Get a DONE entry given a pair ID, a directory ID and a name. This method is used when testing whether
        /// a list of remote files and folders are the same as those stored locally. The directory ID can be obtained by looking
        /// up the directory ID from the DirectoryKeyValue table with the directory tokens.
        /// </summary>
        /// <param name="pairID">Pair ID</param>
        /// <param name="directoryID">Directory ID, -1 otherwise. Should be used when looking for child items in a folder.</param>
        /// <param name="name">File or folder name to look up in the directory ID (child)</param>
        /// <param name="size">On return if the DONE entry was found, the stored size. Undefined otherwise</param>
        /// <param name="modified">On return if the DONE entry was found, the stored last modified time. Undefined otherwise</param>
        /// <returns>True if a DONE entry was found, otherwise false.</returns>
        Boolean GetDone(Int64 pairID, Int64 directoryID, String name, ref UInt64 size, ref UInt32 modified);
        /// <summary>
        /// Records a DONE entry for the item with its size and modified time. Use -1 as the
        /// directory ID for root-level items.
        /// </summary>
        Boolean SetDone(Int64 pairID, Int64 directoryID, string name, UInt64 size, uint modified);

        /// <summary>
        /// Mark a ToDo entry as done.
        /// </summary>
        /// <param name="recordID">ToDo ID</param>
        /// <returns></returns>
        Boolean SetToDoAsDone(Int64 recordID);

        /// <summary>
        /// Reset or update a ToDo entry. This is used to set a download ETag, an upload RevisionLabel or the local path to the
        /// Windows shell path.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        Boolean SetToDo(IToDoItem item);

        /// <summary>
        /// Update temporary level ToDoItem meta data
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        Boolean SetToDoTempInfo(IToDoItem item);

        /// <summary>
        /// Reset or update an error entry. This is only used by the Sync.GenerateDownloadTodos and the Sync.GenerateUploadTodos algorithms.
        /// The reason for this update method to only touch the error ID is that the Action and Type will not be updated for existing ToDo entries.
        /// In other words the files and folders to be Downloaded will not be switched to be Uploaded or vice versa. Any error return from the IDriver
        /// code will be associated with source of the ToDo entry. If the remote item is desired to be on the receiving end of deletion the
        /// appropriate local name / sync error code will be used.
        /// </summary>
        /// <param name="recordID"></param>
        /// <param name="errorID"></param>
        /// <returns></returns>
        Boolean SetToDoError(Int64 recordID, Int64 errorID);

        /// <summary>
        /// Delete a ToDo entry. Only one pair is dropped including all child.
        /// </summary>
        /// <param name="recordID">ToDo ID</param>
        /// <returns></returns>
        Boolean DeleteToDo(Int64 recordID);

        /// <summary>
        /// Remove any deleted ToDoItem(s) that match both TransportPath and Error. These are Items that have maybe been reported as
        /// deleted from the Transport (for example, it no longer exists) but have not been acknowledged as deleted by the client.
        /// This method is useful when the client is acknowledging the deletion and is not wishing to hear about deleted events anymore.
        /// </summary>
        /// <param name="item">The deleted item to be cleared.</param>
        void ClearPendingItemDeletes(IToDoItem item);

        /// <summary>
        /// Get the total number of ToDo(s), both pending and not yet resolved.
        /// </summary>
        /// <param name="actualCount">Number of tasks that still need work</param>
        /// <param name="runningCount">Number of tasks that still need work plus the number of tasks to be completed</param>
        /// <param name="actualBytes">Number of bytes in the requested tasks</param>
        /// <param name="runningBytes">Number of bytes in the requested tasks plus the bytes done so far</param>
        void GetToDoCounts(out long actualCount, out long runningCount, out UInt64 actualBytes, out UInt64 runningBytes);
        
        /// <summary>
        /// Update ToDoCounts table. It's updated for all clients.
        /// </summary>
        void UpdateToDoCounts();

        /// <summary>
        /// Get a ToDo entry for a given ToDo ID
        /// </summary>
        /// <param name="recordID"></param>
        /// <returns>True if successful in locating a ToDo entry, otherwise false</returns>
        Boolean GetToDo(Int64 recordID, out IToDoItem item);

        /// <summary>
        /// Get a ToDo entry given a pair ID, a directory ID which also might be the ToDo folder ID, and a name. This method is useful
        /// when updating any of the ToDo entry values.
        /// </summary>
        /// <param name="pairID">Sync pair ID</param>
        /// <param name="directoryID">Potential ToDo Directory ID</param>
        /// <param name="name">File or folder to look up</param>
        /// <param name="item">On return the matching ToDo entry, if one exists.</param>
        /// <returns></returns>
        Boolean GetToDo(Int64 pairID, Int64 directoryID, String name, out IToDoItem item);

        /// <summary>
        /// Get the first in line ToDo of the highest priority, that is not currently being worked on. This would be half of the call needed to determine if there is
        /// any unfinished work.
        /// </summary>
        /// <param name="recordID">On return the ID of the ToDo found.</param>
        /// <see>WDManifest.DBDescription.TodoTable</see>
        /// <returns>True if a ToDo was found, otherwise false</returns>
        Boolean GetHighestPriorityToDo(out Int64 recordID);

        /// <summary>
        /// Enumerate SyncError errors. In the case of a Unit Test, ToDos with errors will NOT be deleted just because they have the error.
        /// This comes in useful for counting tests and conflicts after a full sync.
        /// </summary>
        /// <returns>List of ToDo errors, empty if no errors occurred. The ToDos with an error will not be dropped.</returns>
        IEnumerable<Int64> GetToDoErrors();

        /// <summary>
        /// Enumerate ToDos that are result of conflict resolution and in the TESTRESULTSYNC mode.
        /// </summary>
        /// <returns>List of ToDo conflicts that exist as a result of not yet being resolved and are in TESTRESULTSYNC mode</returns>
        IEnumerable<Int64> GetToDoConflictsWithResolutions();
        /// <summary>
        /// Clear the JournalDirectoryItem, JournalDirectories, ToDo / DONE, and Directory / File tables.
        /// </summary>
        void DropAll();

    }
}
