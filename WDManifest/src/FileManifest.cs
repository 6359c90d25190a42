/*
 * Keeps a SQLite record of sync state: folder pairs, per-path cursors with their file and folder
 * hashes, a tree of directory names with done entries, a queue of to-do rows with count totals,
 * and a journal that snapshots each directory's listing. FileManifestImpl prepares most of its
 * statements once in its constructor and reuses them by rebinding parameters, so calls on it must
 * not overlap; FileManifest serialises them by locking the implementation object. Directory paths
 * arrive as token sequences and resolve to row IDs by walking parent links from -1. SetCurrent
 * fills the journal, and GetChanges compares a fresh listing against it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Text;

namespace WDManifest
{
	using WDTransport.Functions;


	/// <summary>
	/// Thread-safe front for FileManifestImpl. Every call takes a lock on the implementation
	/// object, so calls from different threads run one at a time on the single SQLite connection
	/// and its shared prepared commands; GetChanges holds it only while it reads the journal.
	/// </summary>
	public class FileManifest : Manifest, IFileManifest, IJournalCache
	{
		/// <summary>
		/// The single implementation object. It is also the lock object for every call, so two
		/// threads never bind parameters on the same prepared command at once.
		/// </summary>
		private readonly FileManifestImpl FileImplementation;


		/// <summary>
		/// Passes the database location and an optional name through; a null or empty name makes
		/// the implementation use its default name.
		/// </summary>
		public FileManifest(string db, string name = null)
		{
			FileImplementation = new FileManifestImpl(db, name);
		}


		#region Journal
		/// <summary>
		/// Resolves the tokens to a journal directory ID and adds any missing levels on the way; an
		/// empty sequence yields -1.
		/// </summary>
		public long GetJournalDirectoryID(IEnumerable<string> tokens)
		{
			lock (FileImplementation) {
				return FileImplementation.GetJournalDirectoryID(tokens);
			}
		}


		/// <summary>
		/// Records or overwrites one snapshot entry under the journal directory parentID.
		/// </summary>
		public void SetJournalItem(long pairID, string name, long size, uint modified, bool isDirectory, long parentID = -1L)
		{
			lock (FileImplementation) {
				FileImplementation.SetJournalItem(pairID, name, size, modified, isDirectory, parentID);
			}
		}


		/// <summary>
		/// True when a snapshot row matching pair, directory and name was removed.
		/// </summary>
		public bool DeleteJournalItem(long pairID, string name, long parentID = -1L)
		{
			lock (FileImplementation) {
				return FileImplementation.DeleteJournalItem(pairID, name, parentID);
			}
		}


		/// <summary>
		/// Clears the snapshot rows of one journal directory for every pair, because the statement
		/// filters on directory only.
		/// </summary>
		public void DeleteJournalItems(long journalDirectoryID)
		{
			lock (FileImplementation) {
				FileImplementation.DeleteJournalItems(journalDirectoryID);
			}
		}
		#endregion Journal


		#region Cursor
		/// <summary>
		/// Removes the cursor row for the path, if one exists.
		/// </summary>
		public void DelCursor(string path)
		{
			lock (FileImplementation) {
				FileImplementation.DelCursor(path);
			}
		}


		/// <summary>
		/// Stores or replaces the cursor and both hashes for a path; null or empty values are kept
		/// as empty strings.
		/// </summary>
		public void SetCursor(string path, string cursor, string filesHash, string foldersHash)
		{
			lock (FileImplementation) {
				FileImplementation.SetCursor(path, cursor, filesHash, foldersHash);
			}
		}


		/// <summary>
		/// False when no cursor row exists for the path. The ref values are reset to null before
		/// the lookup, so a miss always hands back nulls.
		/// </summary>
		public bool GetCursor(string path, ref string cursor, ref string filesHash, ref string foldersHash)
		{
			lock (FileImplementation) {
				return FileImplementation.GetCursor(path, ref cursor, ref filesHash, ref foldersHash);
			}
		}
		#endregion Cursor


		#region Pairs
		/// <summary>
		/// Returns the new PairID, or -1 when the insert added no row.
		/// </summary>
		public long AddPair(string left, string right)
		{
			lock (FileImplementation) {
				return FileImplementation.AddPair(left, right);
			}
		}


		/// <summary>
		/// True when the pair row was removed.
		/// </summary>
		public bool DeletePair(string left, string right)
		{
			lock (FileImplementation) {
				return FileImplementation.DeletePair(left, right);
			}
		}


		/// <summary>
		/// False, with pairID set to -1, when no row has this left and right.
		/// </summary>
		public bool GetPairID(string left, string right, out long pairID)
		{
			lock (FileImplementation) {
				return FileImplementation.GetPairID(left, right, out pairID);
			}
		}


		/// <summary>
		/// Fills left and right from the pair row; both stay null and the result is false when the
		/// ID is unknown.
		/// </summary>
		public bool GetPair(long pairID, ref string left, ref string right)
		{
			lock (FileImplementation) {
				return FileImplementation.GetPair(pairID, ref left, ref right);
			}
		}


		/// <summary>
		/// The implementation copies the rows into an array, so the returned sequence can be
		/// enumerated after the lock is released.
		/// </summary>
		public IEnumerable<Tuple<string, string>> GetPairs()
		{
			lock (FileImplementation) {
				return FileImplementation.GetPairs();
			}
		}


		public int GetTotalPairs()
		{
			lock (FileImplementation) {
				return FileImplementation.GetTotalPairs();
			}
		}
		#endregion Pairs


		#region Done
		/// <summary>
		/// Resolves a token path in the Directories tree and creates missing rows. Unlike the
		/// journal variant, it throws when a needed row can be neither found nor inserted.
		/// </summary>
		public long GetDirectoryID(IEnumerable<string> tokens)
		{
			lock (FileImplementation) {
				return FileImplementation.GetDirectoryID(tokens);
			}
		}


		/// <summary>
		/// Rebuilds the path for a directory ID by following parent links; an unknown ID yields an
		/// empty string.
		/// </summary>
		public string GetDirectory(long id)
		{
			lock (FileImplementation) {
				return FileImplementation.GetDirectory(id);
			}
		}


		/// <summary>
		/// False, with size and modified set to zero, when no done row matches.
		/// </summary>
		public bool GetDone(long pairID, long directoryID, string name, ref ulong size, ref uint modified)
		{
			lock (FileImplementation) {
				return FileImplementation.GetDone(pairID, directoryID, name, ref size, ref modified);
			}
		}


		/// <summary>
		/// Stores or overwrites the size and time recorded for one name.
		/// </summary>
		public bool SetDone(long pairID, long directoryID, string name, ulong size, uint modified)
		{
			lock (FileImplementation) {
				return FileImplementation.SetDone(pairID, directoryID, name, size, modified);
			}
		}
		#endregion Done


		#region ToDos
		/// <summary>
		/// Deletes the to-do row; false when no row had that ID.
		/// </summary>
		public bool SetToDoAsDone(long recordID)
		{
			lock (FileImplementation) {
				return FileImplementation.SetToDoAsDone(recordID);
			}
		}


		/// <summary>
		/// Copies the totals held in count row 0 into count row 1.
		/// </summary>
		public void UpdateToDoCounts()
		{
			lock (FileImplementation) {
				FileImplementation.UpdateToDoCounts();
			}
		}


		/// <summary>
		/// Deletes every to-do row that shares the item's pair and Op.
		/// </summary>
		public void ClearPendingItemDeletes(IToDoItem item)
		{
			lock (FileImplementation) {
				FileImplementation.ClearPendingItemDeletes(item);
			}
		}


		/// <summary>
		/// Adds the item, or updates the row that already has its RecordID.
		/// </summary>
		public bool SetToDo(IToDoItem item)
		{
			lock (FileImplementation) {
				return FileImplementation.SetToDo(item);
			}
		}


		/// <summary>
		/// Writes only the temp columns of the item's row.
		/// </summary>
		public bool SetToDoTempInfo(IToDoItem item)
		{
			lock (FileImplementation) {
				return FileImplementation.SetToDoTempInfo(item);
			}
		}


		/// <summary>
		/// A non-zero errorID keeps the row out of GetHighestPriorityToDo from then on.
		/// </summary>
		public bool SetToDoError(long recordID, long errorID)
		{
			lock (FileImplementation) {
				return FileImplementation.SetToDoError(recordID, errorID);
			}
		}


		/// <summary>
		/// Has the same effect as SetToDoAsDone: the row is deleted.
		/// </summary>
		public bool DeleteToDo(long recordID)
		{
			lock (FileImplementation)
			{
				return FileImplementation.DeleteToDo(recordID);
			}
		}


		/// <summary>
		/// All four values come from one query run under one lock hold.
		/// </summary>
		public void GetToDoCounts(out long actualCount, out long runningCount, out ulong actualBytes, out ulong runningBytes)
		{
			lock (FileImplementation) {
				FileImplementation.GetToDoCounts(out actualCount, out runningCount, out actualBytes, out runningBytes);
			}
		}


		/// <summary>
		/// item is null and the result is false when no row has the ID.
		/// </summary>
		public bool GetToDo(long recordID, out IToDoItem item)
		{
			lock (FileImplementation) {
				return FileImplementation.GetToDo(recordID, out item);
			}
		}


		/// <summary>
		/// Looks a row up by pair, directory and name instead of by RecordID.
		/// </summary>
		public bool GetToDo(long pairID, long directoryID, string name, out IToDoItem item)
		{
			lock (FileImplementation) {
				return FileImplementation.GetToDo(pairID, directoryID, name, out item);
			}
		}


		/// <summary>
		/// False when no row is runnable.
		/// </summary>
		public bool GetHighestPriorityToDo(out long recordID)
		{
			lock (FileImplementation) {
				return FileImplementation.GetHighestPriorityToDo(out recordID);
			}
		}


		/// <summary>
		/// Returned as an array, so enumerating it after the lock is released does not touch a
		/// reader.
		/// </summary>
		public IEnumerable<long> GetToDoErrors()
		{
			lock (FileImplementation) {
				return FileImplementation.GetToDoErrors();
			}
		}


		public IEnumerable<long> GetToDoConflictsWithResolutions()
		{
			lock (FileImplementation) {
				return FileImplementation.GetToDoConflictsWithResolutions();
			}
		}


		/// <summary>
		/// Rolls back any open transaction, then drops every table in the database.
		/// </summary>
		public void DropAll()
		{
			lock (FileImplementation) {
				FileImplementation.DropAll();
			}
		}
		#endregion ToDos


		#region Transactions
		public override void BeginTransaction()
		{
			lock (FileImplementation) {
				FileImplementation.BeginTransaction();
			}
		}


		public override void CommitTransaction()
		{
			lock (FileImplementation) {
				FileImplementation.CommitTransaction();
			}
		}


		public override void RollbackTransaction()
		{
			lock (FileImplementation) {
				FileImplementation.RollbackTransaction();
			}
		}
		#endregion Transactions


		#region IDisposable
		/// <summary>
		/// Disposes the base part before the implementation. The implementation releases every
		/// prepared command and the shared connection.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			if (FileImplementation != null) FileImplementation.Dispose();
		}
		#endregion IDisposable


		#region IJournalCache
		/// <summary>
		/// Compares a fresh listing of one directory with its journal snapshot and returns three
		/// arrays. They are items present now but not in the snapshot, snapshot entries no longer
		/// present (rebuilt as file or folder objects of folder), and items present in both whose
		/// details differ. The listing must be a List&lt;IItem&gt;; any other type throws
		/// ArgumentException before anything is read.
		/// </summary>
		public void GetChanges(long pairID, IFolder folder, IEnumerable<string> directoryTokens, IEnumerable<IItem> currentDirectoryItems, out IEnumerable<IItem> itemsAdded, out IEnumerable<IItem> itemsDeleted, out IEnumerable<IItem> itemsChanged)
		{
			if (!(currentDirectoryItems is List<IItem>)) {
				throw new ArgumentException();
			}

			Contract.Requires(folder != null);
			var isEqual = new IsEqualItem();
			var isEqualButChanged = new IsEqualButChangedItem();
			itemsAdded = Enumerable.Empty<IItem>();
			itemsDeleted = Enumerable.Empty<IItem>();
			itemsChanged = Enumerable.Empty<IItem>();
			// Runs under its own lock hold, before the read below. Missing journal directory rows
			// are created here, so a directory never seen before has an empty snapshot and every
			// current item counts as added.
			var journalDirectoryID = GetJournalDirectoryID(directoryTokens);
			var journalDirectoryItems = Enumerable.Empty<IItem>();
			// The entries are read through a clone of the implementation's shared connection, made
			// under the lock, as cloning queries the shared one. They are copied into a list so the
			// reader is closed before the set operations run.
			lock (FileImplementation) {
				using (IJournalEntries journalEntries = new JournalEntries(FileImplementation.Connection, journalDirectoryID)) {
					journalDirectoryItems = new List<IItem>(journalEntries);
				}
			}
			// Except returns the distinct listing items that have no snapshot match under
			// IsEqualItem; a listing of a, b against a snapshot of b, c gives a.
			itemsAdded = currentDirectoryItems.Except(journalDirectoryItems, isEqual).ToArray();
			// Snapshot entries with no match in the listing are the deleted items. Each one is
			// rebuilt through folder as a folder or file according to its stored directory flag.
			// With a, b listed and b, c in the snapshot, c comes back as folder.File("c") if it
			// was stored as a file.
			itemsDeleted = journalDirectoryItems.Except(currentDirectoryItems, isEqual).Select(x => x.IsDirectory() ? (IItem)folder.Folder(x.Name) : (IItem)folder.File(x.Name)).ToArray();
			// Intersect keeps the listing items that have a snapshot match under
			// IsEqualButChangedItem, so the returned objects come from the current listing; that
			// comparer alone decides what counts as changed.
			itemsChanged = currentDirectoryItems.Intersect(journalDirectoryItems, isEqualButChanged).ToArray(); // x2 effort
		}


		/// <summary>
		/// Replaces the journal snapshot of one directory with the given listing. When the listing
		/// is empty, every subdirectory in the old snapshot is first given an empty listing too,
		/// and so on recursively, so an emptied tree leaves no snapshot rows below it. The nested
		/// calls re-enter the lock, which C# allows on the same thread.
		/// </summary>
		public void SetCurrent(long pairID, IEnumerable<string> directoryTokens, IEnumerable<IItem> currentDirectoryItems) 
		{
			lock (FileImplementation) {
				var journalDirectoryID = GetJournalDirectoryID(directoryTokens);
				if (currentDirectoryItems.Count() == 0) {
					var journalDirectoryItems = Enumerable.Empty<IItem>();
					using (IJournalEntries journalEntries = new JournalEntries(FileImplementation.Connection, journalDirectoryID)) {
						journalDirectoryItems = new List<IItem>(journalEntries);
					}
					// Child token paths are the stored name plus the platform separator. For
					// example, tokens root\ with a stored subdirectory docs become root\, docs\ on
					// Windows.
					var journalDirectoryNames = journalDirectoryItems.Where(x => x.IsDirectory()).Select(x => x.Name);
					foreach (var journalDirectoryName in journalDirectoryNames) {
						SetCurrent(pairID, directoryTokens.Concat(new string[] { journalDirectoryName + Path.DirectorySeparatorChar }), currentDirectoryItems);
					}
				}
				// Old rows are removed before the new ones are written, so entries missing from
				// the listing disappear instead of lingering.
				DeleteJournalItems(journalDirectoryID);
				foreach (var item in currentDirectoryItems) {
					// Each entry stores its size as a signed value, its last write time converted
					// through PosixDateTime, and whether it is an IFolder. SetJournalItem switches
					// to an update if the insert is ignored.
					SetJournalItem(pairID, item.Name, (long) item.Size, new WDUtilities.PosixDateTime(item.LastWriteTimeUTC), item is IFolder, journalDirectoryID);
				}
			}
		}
		#endregion IJournalCache


		/// <summary>
		/// A file manifest.
		/// </summary>
		/// <remarks>
		/// The manifest is not thread safe. Callers should use a lock.
		/// </remarks>
		internal class FileManifestImpl : ManifestImpl
		{
			/// <summary>
			/// Prepared commands are created once by the constructor and reused on every call by
			/// binding new parameter values. That shared parameter state is why calls must come
			/// through the outer lock.
			/// </summary>
			private SQLiteCommand JournalInsertItemCommand = null;
			private SQLiteCommand JournalDeleteItemCommand = null;
			private SQLiteCommand JournalDeleteItemsCommand = null;
			private SQLiteCommand JournalUpdateItemCommand = null;
			private SQLiteCommand JournalInsertDirectoryCommand = null;
			private SQLiteCommand JournalSelectDirectoryIdCommand = null;
			private SQLiteCommand InsertCursorCommand = null;
			private SQLiteCommand UpdateCursorCommand = null;
			private SQLiteCommand GetCursorCommand = null;
			private SQLiteCommand AddPairCommand = null;
			private SQLiteCommand DeletePairCommand = null;
			private SQLiteCommand GetPairIDCommand = null;
			private SQLiteCommand GetDoneCommand = null;
			private SQLiteCommand SetDoneCommand = null;
			private SQLiteCommand SetToDoAsDoneCommand = null;
			private SQLiteCommand SetToDoCommand = null;
			private SQLiteCommand SetToDoTempInfoCommand = null;
			private SQLiteCommand SetToDoErrorCommand = null;
			private SQLiteCommand DeleteToDoCommand = null;
			private SQLiteCommand GetToDoCountsCommand = null;
			private SQLiteCommand GetToDoCommand = null;
			private SQLiteCommand GetToDoByNameCommand = null;
			private SQLiteCommand GetHighestPriorityToDoCommand = null;
			private SQLiteCommand GetToDoErrorsCommand = null;
			private SQLiteCommand GetToDoConflictsCommand = null;
			private SQLiteCommand SelectDirectoryCommand = null;
			private SQLiteCommand InsertDirectoryCommand = null;
			private SQLiteCommand SelectDirectoryIdCommand = null;
			private SQLiteCommand UpdateToDoCountsCommand = null;
			private SQLiteCommand ClearPendingItemDeletesCommand = null;


			/// <summary>
			/// Prepares every reusable command. A null or empty name is replaced by the default
			/// name before the base runs, and the base must have set up Connection by then, since
			/// each Prepare method creates its command from it.
			/// </summary>
			public FileManifestImpl(string db, string name = null) 
				: base(db, String.IsNullOrEmpty(name) ? "WDManifest.fileManifest.txt" : name) 
			{
				JournalDeleteItemsCommand = PrepareJournalDeleteItemsCommand();
				JournalInsertItemCommand = PrepareJournalInsertItemCommand();
				JournalDeleteItemCommand = PrepareJournalDeleteItemCommand();
				JournalUpdateItemCommand = PrepareJournalUpdateItemCommand();
				JournalInsertDirectoryCommand = PrepareJournalInsertDirectoryCommand();
				JournalSelectDirectoryIdCommand = PrepareJournalSelectDirectoryIdCommand();
				InsertCursorCommand = PrepareInsertCursorCommand();
				UpdateCursorCommand = PrepareUpdateCursorCommand();
				GetCursorCommand = PrepareGetCursorCommand();
				AddPairCommand = PrepareAddPairCommand();
				DeletePairCommand = PrepareDeletePairCommand();
				GetPairIDCommand = PrepareGetPairIDCommand();
				SetDoneCommand = PrepareSetDoneCommand();
				GetDoneCommand = PrepareGetDoneCommand();
				SetToDoAsDoneCommand = PrepareSetToDoAsDoneCommand();
				SetToDoCommand = PrepareSetToDoCommand();
				SetToDoTempInfoCommand = PrepareSetToDoTempInfoCommand();
				SetToDoErrorCommand = PrepareSetToDoErrorCommand();
				DeleteToDoCommand = PrepareDeleteToDoCommand();
				GetToDoCountsCommand = PrepareGetToDoCountsCommand();
				GetToDoCommand = PrepareGetToDoCommand();
				GetToDoByNameCommand = PrepareGetToDoByNameCommand();
				GetHighestPriorityToDoCommand = PrepareGetHighestPriorityToDoCommand();
				GetToDoErrorsCommand = PrepareGetToDoErrorsCommand();
				GetToDoConflictsCommand = PrepareGetToDoConflictsCommand();
				InsertDirectoryCommand = PrepareInsertDirectoryCommand();
				SelectDirectoryIdCommand = PrepareSelectDirectoryIdCommand();
				SelectDirectoryCommand = PrepareSelectDirectoryCommand();
				UpdateToDoCountsCommand = PrepareUpdateToDoCountsCommand();
				ClearPendingItemDeletesCommand = PrepareClearPendingItemDeletesCommand();
			}


			#region Upgrade
			protected override void UpgradeTables(SQLiteCommand command)
			{
				command.CommandText = @"ALTER TABLE [ToDo] ADD COLUMN [PendingSince] [datetime] NULL;";
				try {
					command.ExecuteNonQuery();
				} catch { /* ignore */ }
			}
			#endregion Upgrade


			#region IDisposable
			/// <summary>
			/// Disposes every command field, including those the base has handled, then closes and
			/// releases the connection. It forces a collection and a finalizer pass so that
			/// released objects are finalized before Dispose returns. Any exception in this part is
			/// swallowed, and the remaining steps are then skipped.
			/// </summary>
			public override void Dispose()
			{
				// The base has already disposed the registered commands, emptied the list and
				// closed the connection.
				base.Dispose();
				try {
					if(JournalInsertItemCommand != null) JournalInsertItemCommand.Dispose();
					if(JournalDeleteItemCommand != null) JournalDeleteItemCommand.Dispose();
					if(JournalDeleteItemsCommand != null) JournalDeleteItemsCommand.Dispose();
					if(JournalUpdateItemCommand != null) JournalUpdateItemCommand.Dispose();
					if(JournalInsertDirectoryCommand != null) JournalInsertDirectoryCommand.Dispose();
					if(JournalSelectDirectoryIdCommand != null) JournalSelectDirectoryIdCommand.Dispose();
					if(InsertCursorCommand != null) InsertCursorCommand.Dispose();
					if(UpdateCursorCommand != null) UpdateCursorCommand.Dispose();
					if(GetCursorCommand != null) GetCursorCommand.Dispose();
					if(AddPairCommand != null) AddPairCommand.Dispose();
					if(DeletePairCommand != null) DeletePairCommand.Dispose();
					if(GetPairIDCommand != null) GetPairIDCommand.Dispose();
					if(GetDoneCommand != null) GetDoneCommand.Dispose();
					if(SetDoneCommand != null) SetDoneCommand.Dispose();
					if(SetToDoAsDoneCommand != null) SetToDoAsDoneCommand.Dispose();
					if(SetToDoCommand != null) SetToDoCommand.Dispose();
					if(SetToDoTempInfoCommand != null) SetToDoTempInfoCommand.Dispose();
					if(SetToDoErrorCommand != null) SetToDoErrorCommand.Dispose();
					if(DeleteToDoCommand != null) DeleteToDoCommand.Dispose();
					if(GetToDoCountsCommand != null) GetToDoCountsCommand.Dispose();
					if(GetToDoCommand != null) GetToDoCommand.Dispose();
					if(GetToDoByNameCommand != null) GetToDoByNameCommand.Dispose();
					if(GetHighestPriorityToDoCommand != null) GetHighestPriorityToDoCommand.Dispose();
					if(GetToDoErrorsCommand != null) GetToDoErrorsCommand.Dispose();
					if(GetToDoConflictsCommand != null) GetToDoConflictsCommand.Dispose();
					if(SelectDirectoryCommand != null) SelectDirectoryCommand.Dispose();
					if(InsertDirectoryCommand != null) InsertDirectoryCommand.Dispose();
					if(SelectDirectoryIdCommand != null) SelectDirectoryIdCommand.Dispose();
					if(UpdateToDoCountsCommand != null) UpdateToDoCountsCommand.Dispose();
					if(ClearPendingItemDeletesCommand != null) ClearPendingItemDeletesCommand.Dispose();

					JournalInsertItemCommand = null;
					JournalDeleteItemCommand = null;
					JournalDeleteItemsCommand = null;
					JournalUpdateItemCommand = null;
					JournalInsertDirectoryCommand = null;
					JournalSelectDirectoryIdCommand = null;
					InsertCursorCommand = null;
					UpdateCursorCommand = null;
					GetCursorCommand = null;
					AddPairCommand = null;
					DeletePairCommand = null;
					GetPairIDCommand = null;
					GetDoneCommand = null;
					SetDoneCommand = null;
					SetToDoAsDoneCommand = null;
					SetToDoCommand = null;
					SetToDoTempInfoCommand = null;
					SetToDoErrorCommand = null;
					DeleteToDoCommand = null;
					GetToDoCountsCommand = null;
					GetToDoCommand = null;
					GetToDoByNameCommand = null;
					GetHighestPriorityToDoCommand = null;
					GetToDoErrorsCommand = null;
					GetToDoConflictsCommand = null;
					SelectDirectoryCommand = null;
					InsertDirectoryCommand = null;
					SelectDirectoryIdCommand = null;
					UpdateToDoCountsCommand = null;
					ClearPendingItemDeletesCommand = null;

					Connection.Close();
					Connection.Dispose();
					Connection = null;
					GC.Collect();
					GC.WaitForPendingFinalizers();
				} catch (Exception) {
					/* ignore */
				}
			}
			#endregion IDisposable


			#region Journal
			/// <summary>
			/// Finds a journal directory by name under a parent; root-level names use parent -1.
			/// This command is not passed to Add, so only this class's Dispose releases it.
			/// </summary>
			SQLiteCommand PrepareJournalSelectDirectoryIdCommand()
			{
				var command = Connection.CreateCommand();
				command.CommandText = @"SELECT [JournalDirectoryID] FROM [JournalDirectories] WHERE [Name]=@Name AND [JournalDirectoryParentID]=@JournalDirectoryParentID;";
				command.AddStringParam("@Name", 255);
				command.AddInt64Param("@JournalDirectoryParentID");
				command.Prepare();
				return command;
			}


			/// <summary>
			/// Write commands are bound to Transaction and passed to Add so the base tracks them.
			/// INSERT OR IGNORE leaves a conflicting row as it is.
			/// </summary>
			SQLiteCommand PrepareJournalInsertDirectoryCommand()
			{
				var command = Connection.CreateCommand();
				command.Transaction = Transaction;
				command.CommandText = @"INSERT OR IGNORE INTO [JournalDirectories] ([JournalDirectoryParentID], [Name]) VALUES (@JournalDirectoryParentID, @Name);";
				command.AddInt64Param("@JournalDirectoryParentID");
				command.AddStringParam("@Name", 255);
				command.Prepare();
				Add(command);
				return command;
			}


			/// <summary>
			/// Clears a whole directory snapshot for all pairs, because the filter is on directory
			/// alone.
			/// </summary>
			SQLiteCommand PrepareJournalDeleteItemsCommand()
			{
				var command = Connection.CreateCommand();
				command.Transaction = Transaction;
				command.CommandText = @"DELETE FROM [JournalDirectoryItems] WHERE [JournalDirectoryID] = @JournalDirectoryID;";
				command.AddInt64Param("@JournalDirectoryID");
				command.Prepare();
				Add(command);
				return command;
			}



			/// <summary>
			/// Parameters are found by name when they are bound, so their order here need not
			/// follow the column order. The OR IGNORE lets SetJournalItem spot an existing entry by
			/// an affected count other than 1.
			/// </summary>
			SQLiteCommand PrepareJournalInsertItemCommand()
			{
				var command = Connection.CreateCommand();
				command.Transaction = Transaction;
				command.CommandText = @"INSERT OR IGNORE INTO [JournalDirectoryItems] ([PairID], [JournalDirectoryID], [Name], [Size], [Modified], [IsDirectory]) VALUES (@PairID, @JournalDirectoryID, @Name, @Size, @Modified, @IsDirectory);";
				command.AddInt64Param("@PairID");
				command.AddInt64Param("@JournalDirectoryID");
				command.AddStringParam("@Name", 255);
				command.AddInt64Param("@Size");
				command.AddBoolParam("@IsDirectory");
				command.AddInt32Param("@Modified");
				command.Prepare();
				Add(command);
				return command;
			}


			/// <summary>
			/// Removes one entry matched on pair, directory and name. Unlike the other journal
			/// writes, it is neither bound to Transaction nor passed to Add.
			/// </summary>
			SQLiteCommand PrepareJournalDeleteItemCommand()
			{
				var command = Connection.CreateCommand();
				command.CommandText = @"DELETE FROM [JournalDirectoryItems] WHERE [PairID]=@PairID AND [JournalDirectoryID]=@JournalDirectoryID AND [Name]=@Name;";
				command.AddInt64Param("@PairID");
				command.AddInt64Param("@JournalDirectoryID");
				command.AddStringParam("@Name", 255);
				command.Prepare();
				return command;
			}
	

			/// <summary>
			/// The WHERE clause has no PairID, so the update reaches every pair's entry with that
			/// name in the directory.
			/// </summary>
			SQLiteCommand PrepareJournalUpdateItemCommand()
			{
				var command = Connection.CreateCommand();
				command.Transaction = Transaction;
				// Updates the size, time and kind of an existing snapshot row, matched on directory
				// and name.
				command.CommandText = @"UPDATE [JournalDirectoryItems] SET [Size] = @Size, [Modified] = @Modified, [IsDirectory] = @IsDirectory WHERE [JournalDirectoryID] = @JournalDirectoryID AND [Name] = @Name;";
				command.AddInt64Param("@JournalDirectoryID");
				command.AddStringParam("@Name", 255);
				command.AddInt64Param("@Size");
				command.AddInt32Param("@Modified");
				command.AddBoolParam("@IsDirectory");
				command.Prepare();
				Add(command);
				return command;
			}


			/// <summary>
			/// Called only after the lookup found no row. It returns the connection's last inserted
			/// row ID as the new directory's ID.
			/// </summary>
			long InsertJournalDirectory(string name, long parentID)
			{
				JournalInsertDirectoryCommand.Parameters["@JournalDirectoryParentID"].Value = parentID;
				JournalInsertDirectoryCommand.Parameters["@Name"].Value = name;
				JournalInsertDirectoryCommand.ExecuteNonQuery();
				return Connection.LastInsertRowId;
			}


			/// <summary>
			/// Looks up the child named name under parentID. A result of -1 is treated as no row,
			/// and that triggers the insert.
			/// </summary>
			long GetJournalDirectoryID(string name, long parentID)
			{
				JournalSelectDirectoryIdCommand.Parameters["@JournalDirectoryParentID"].Value = parentID;
				JournalSelectDirectoryIdCommand.Parameters["@Name"].Value = name;
				var journalDirectoryID = JournalSelectDirectoryIdCommand.GetInt64(-1);
				if (journalDirectoryID == -1) {
					journalDirectoryID = InsertJournalDirectory(name, parentID);
				}
				return journalDirectoryID;
			}


			/// <summary>
			/// Walks the tokens from the root, and each level's ID becomes the parent of the next.
			/// For tokens a\ and b\, with a\ under -1 stored as 3 and b\ under 3 stored as 7, the
			/// result is 7. An empty sequence returns -1.
			/// </summary>
			public long GetJournalDirectoryID(IEnumerable<string> tokens)
			{
				var parentID = -1L;
				foreach (var token in tokens) {
					parentID = GetJournalDirectoryID(token, parentID);
				}
				return parentID;
			}


			/// <summary>
			/// Upsert: the insert reports one affected row only when it added a row. Any other
			/// count falls through to the update, which rewrites size, time and kind of the row
			/// matched on directory and name, without using the pair ID.
			/// </summary>
			public void SetJournalItem(long pairID, string name, long size, uint modified, bool isDirectory, long parentID = -1L)
			{
				JournalInsertItemCommand.Parameters["@PairID"].Value = pairID;
				JournalInsertItemCommand.Parameters["@JournalDirectoryID"].Value = parentID;
				JournalInsertItemCommand.Parameters["@Name"].Value = name;
				JournalInsertItemCommand.Parameters["@Size"].Value = size;
				JournalInsertItemCommand.Parameters["@IsDirectory"].Value = isDirectory;
				JournalInsertItemCommand.Parameters["@Modified"].Value = modified;
				if (JournalInsertItemCommand.ExecuteNonQuery() != 1) {
					JournalUpdateItemCommand.Parameters["@JournalDirectoryID"].Value = parentID;
					JournalUpdateItemCommand.Parameters["@Name"].Value = name;
					JournalUpdateItemCommand.Parameters["@Size"].Value = size;
					JournalUpdateItemCommand.Parameters["@IsDirectory"].Value = isDirectory;
					JournalUpdateItemCommand.Parameters["@Modified"].Value = modified;
					JournalUpdateItemCommand.ExecuteNonQuery();
				}
			}


			/// <summary>
			/// True when at least one row was deleted.
			/// </summary>
			public bool DeleteJournalItem(long pairID, string name, long parentID = -1L)
			{
				JournalDeleteItemCommand.Parameters["@PairID"].Value = pairID;
				JournalDeleteItemCommand.Parameters["@JournalDirectoryID"].Value = parentID;
				JournalDeleteItemCommand.Parameters["@Name"].Value = name;
				return JournalDeleteItemCommand.ExecuteNonQuery() != 0;
			}


			public void DeleteJournalItems(long journalDirectoryID)
			{
				JournalDeleteItemsCommand.Parameters["@JournalDirectoryID"].Value = journalDirectoryID;
				JournalDeleteItemsCommand.ExecuteNonQuery();
			}
			#endregion Journal


			#region Cursor
			/// <summary>
			/// Forms a pair with the update command below; SetCursor tries this insert first and
			/// falls back to the update.
			/// </summary>
			SQLiteCommand PrepareInsertCursorCommand()
			{
				var command = Connection.CreateCommand();
				command.Transaction = Transaction;
				command.CommandText = @"INSERT OR IGNORE INTO [Cursors] ([Path], [Cursor], [FilesHash], [FoldersHash]) VALUES (@Path, @Cursor, @FilesHash, @FoldersHash);";
				command.AddStringParam("@Path", 255);
				command.AddStringParam("@Cursor", 255);
				command.AddStringParam("@FilesHash", 255);
				command.AddStringParam("@FoldersHash", 255);
				command.Prepare();
				Add(command);
				return command;
			}


			SQLiteCommand PrepareUpdateCursorCommand()
			{
				var command = Connection.CreateCommand();
				command.Transaction = Transaction;
				command.CommandText = @"UPDATE [Cursors] SET [Cursor] = @Cursor, [FilesHash] = @FilesHash, [FoldersHash] = @FoldersHash WHERE [Path]=@Path;";
				command.AddStringParam("@Path", 255);
				command.AddStringParam("@Cursor", 255);
				command.AddStringParam("@FilesHash", 255);
				command.AddStringParam("@FoldersHash", 255);
				command.Prepare();
				Add(command);
				return command;
			}


			/// <summary>
			/// Read with SingleRow by GetCursor, so only the first row for the path is used.
			/// </summary>
			SQLiteCommand PrepareGetCursorCommand()
			{
				var command = Connection.CreateCommand();
				command.CommandText = @"SELECT [Cursor], [FilesHash], [FoldersHash] FROM [Cursors] WHERE [Path]=@Path;";
				command.AddStringParam("@Path", 255);
				command.Prepare();
				return command;
			}


			/// <summary>
			/// Uses a one-off command instead of a prepared one; it is created, run and disposed on
			/// each call.
			/// </summary>
			public void DelCursor(string path)
			{
				using (var command = Connection.CreateCommand()) {
					command.CommandText = @"DELETE FROM [Cursors] WHERE [Path]=@Path;";
					command.AddStringParam("@Path", 255);
					command.Parameters["@Path"].Value = path;
					command.ExecuteNonQuery();
				}
			}


			/// <summary>
			/// Null or empty cursor and hash values are stored as empty strings. When the insert
			/// affects no row, a row for the path is taken to exist and is overwritten by the
			/// update with the same four values.
			/// </summary>
			public void SetCursor(string path, string cursor, string filesHash, string foldersHash)
			{
				InsertCursorCommand.Parameters["@Path"].Value = path;
				InsertCursorCommand.Parameters["@Cursor"].Value = string.IsNullOrEmpty(cursor) ? string.Empty : cursor;
				InsertCursorCommand.Parameters["@FilesHash"].Value = string.IsNullOrEmpty(filesHash) ? string.Empty : filesHash;
				InsertCursorCommand.Parameters["@FoldersHash"].Value = string.IsNullOrEmpty(foldersHash) ? string.Empty : foldersHash;
				if(InsertCursorCommand.ExecuteNonQuery() == 0) {
					UpdateCursorCommand.Parameters["@Path"].Value = path;
					UpdateCursorCommand.Parameters["@Cursor"].Value = string.IsNullOrEmpty(cursor) ? string.Empty : cursor;
					UpdateCursorCommand.Parameters["@FilesHash"].Value = string.IsNullOrEmpty(filesHash) ? string.Empty : filesHash;
					UpdateCursorCommand.Parameters["@FoldersHash"].Value = string.IsNullOrEmpty(foldersHash) ? string.Empty : foldersHash;
					UpdateCursorCommand.ExecuteNonQuery();
				}
			}


			/// <summary>
			/// On a hit, each column that is NULL in the database still comes back as null, yet the
			/// result is true.
			/// </summary>
			public bool GetCursor(string path, ref string cursor, ref string filesHash, ref string foldersHash)
			{
				var result = false;
				cursor = null;
				filesHash = null;
				foldersHash = null;
				GetCursorCommand.Parameters["@Path"].Value = path;
				using(var reader = GetCursorCommand.ExecuteReader(CommandBehavior.SingleRow)) {
					if(reader.Read()) {
						if (!reader.IsDBNull(0)) cursor = reader.GetString(0);
						if (!reader.IsDBNull(1)) filesHash = reader.GetString(1);
						if (!reader.IsDBNull(2)) foldersHash = reader.GetString(2);
						result = true;
					}
				}
				return result;
			}
			#endregion Cursor


			#region Pairs
			SQLiteCommand PrepareAddPairCommand()
			{
				var command = Connection.CreateCommand();
				command.Transaction = Transaction;
				command.CommandText = @"INSERT OR IGNORE INTO [Pairs] ([Left], [Right]) VALUES (@Left, @Right);";
				command.AddStringParam("@Left", 255);
				command.AddStringParam("@Right", 255);
				command.Prepare();
				Add(command);
				return command;
			}


			SQLiteCommand PrepareDeletePairCommand()
			{
				var command = Connection.CreateCommand();
				command.Transaction = Transaction;
				command.CommandText = @"DELETE FROM [Pairs] WHERE [Left] = @Left AND [Right] = @Right;";
				command.AddStringParam("@Left", 255);
				command.AddStringParam("@Right", 255);
				command.Prepare();
				Add(command);
				return command;
			}


			SQLiteCommand PrepareGetPairIDCommand()
			{
				var command = Connection.CreateCommand();
				command.CommandText = @"SELECT [PairID] FROM [Pairs] WHERE [Left] = @Left AND [Right] = @Right;";
				command.AddStringParam("@Left", 255);
				command.AddStringParam("@Right", 255);
				command.Prepare();
				return command;
			}


			/// <summary>
			/// Returns the new row's ID when the insert added a row; when the insert is ignored it
			/// returns -1.
			/// </summary>
			public long AddPair(string left, string right) {
				AddPairCommand.Parameters["@Left"].Value = left;
				AddPairCommand.Parameters["@Right"].Value = right;
				if (AddPairCommand.ExecuteNonQuery() != 0) {
					return Connection.LastInsertRowId;
				}
				return -1;
			}


			/// <summary>
			/// True when a pair row was deleted.
			/// </summary>
			public bool DeletePair(string left, string right)
			{
				DeletePairCommand.Parameters["@Left"].Value = left;
				DeletePairCommand.Parameters["@Right"].Value = right;
				return DeletePairCommand.ExecuteNonQuery() != 0;
			}


			/// <summary>
			/// A lookup result of -1 is treated as no match, so the method returns false and pairID
			/// is -1.
			/// </summary>
			public bool GetPairID(string left, string right, out long pairID)
			{
				GetPairIDCommand.Parameters["@Left"].Value = left;
				GetPairIDCommand.Parameters["@Right"].Value = right;
				pairID = GetPairIDCommand.GetInt64(-1);
				return pairID != -1;
			}


			/// <summary>
			/// Builds a one-off command per call. Both outputs are cleared first and stay null when
			/// no pair has that ID.
			/// </summary>
			public bool GetPair(long pairID, ref string left, ref string right)
			{
				var result = false;
				left = right = null;
				using (var command = Connection.CreateCommand()) {
					command.CommandText = @"SELECT [Left], [Right] FROM [Pairs] WHERE [PairID]=@PairID;";
					command.Parameters.AddWithValue("@PairID", pairID);
					using(var reader = command.ExecuteReader(CommandBehavior.SingleRow)) {
						result = reader.Read();
						if(result) {
							left = reader.GetString(0);
							right = reader.GetString(1);
						}
					}
				}
				return result;
			}


			/// <summary>
			/// PairID is selected, but only Left and Right are returned. ToArray runs inside the
			/// using block because the rows must be read before the reader is disposed.
			/// </summary>
			public IEnumerable<Tuple<string, string>> GetPairs()
			{
				var result = Enumerable.Empty<Tuple<string, string>>();
				using (var command = Connection.CreateCommand()) {
					command.CommandText = @"SELECT [PairID], [Left], [Right] FROM [Pairs];";
					using (var reader = command.ExecuteReader()) {
                        result = reader.Cast<IDataRecord>().Select<IDataRecord, Tuple<string, string>>(x => new Tuple<string, string>(x.GetString(1), x.GetString(2))).ToArray();
					}
				}
				return result;
			}


			/// <summary>
			/// A fresh command counts all pair rows on each call.
			/// </summary>
			public int GetTotalPairs()
			{
				using (var command = Connection.CreateCommand()) {
					command.CommandText = @"SELECT COUNT(*) FROM [Pairs];";
					return command.GetInt32(0);
				}
			}
			#endregion Pairs


			#region ToDo
			/// <summary>
			/// Sets Count and Bytes of row 1 to those of row 0 with two scalar subqueries; row 0
			/// holding 5 and 1200 leaves row 1 with 5 and 1200.
			/// </summary>
			SQLiteCommand PrepareUpdateToDoCountsCommand()
			{
				var command = Connection.CreateCommand();
				command.Transaction = Transaction;
				command.CommandText = @"UPDATE ToDoCounts SET [Count] = (SELECT ToDoCounts.[Count] FROM ToDoCounts WHERE ID=0), [Bytes] = (SELECT ToDoCounts.[Bytes] FROM ToDoCounts WHERE ID=0) WHERE ID=1;";
				command.Prepare();
				Add(command);
				return command;
			}


			/// <summary>
			/// Reads every count row; GetToDoCounts keeps only IDs 0 and 1.
			/// </summary>
			SQLiteCommand PrepareGetToDoCountsCommand()
			{
				var command = Connection.CreateCommand();
				command.CommandText = @"SELECT [ID], [Count], [Bytes] FROM [ToDoCounts];";
				command.Prepare();
				return command;
			}


			/// <summary>
			/// Picks the runnable row with the largest RecordID: Op must be non-zero and both
			/// ErrorID and ConflictID zero, so newer rows win.
			/// </summary>
			SQLiteCommand PrepareGetHighestPriorityToDoCommand()
			{
				var command = Connection.CreateCommand();
				command.CommandText = @"SELECT [RecordID] FROM [ToDo] WHERE [Op] <> 0 AND [ErrorID] = 0 AND [ConflictID] = 0 ORDER BY [RecordID] DESC LIMIT 1;";
				command.Prepare();
				return command;
			}


			/// <summary>
			/// Errored rows are listed only while they are not also in conflict; conflict rows come
			/// from the separate query below.
			/// </summary>
			SQLiteCommand PrepareGetToDoErrorsCommand()
			{
				var command = Connection.CreateCommand();
				command.CommandText = @"SELECT [RecordID] FROM [ToDo] WHERE [ErrorID] <> 0 AND [ConflictID] = 0 ORDER BY [RecordID] DESC;";
				command.Prepare();
				return command;
			}


			/// <summary>
			/// Lists every row with a conflict, whatever its error state, newest RecordID first.
			/// </summary>
			SQLiteCommand PrepareGetToDoConflictsCommand()
			{
				var command = Connection.CreateCommand();
				command.CommandText = @"SELECT [RecordID] FROM [ToDo] WHERE [ConflictID] <> 0 ORDER BY [RecordID] DESC;";
				command.Prepare();
				return command;
			}


			/// <summary>
			/// This column order fixes the ordinals that GetToDo reads: PendingSince sits at 17 and
			/// ConflictID last at 18.
			/// </summary>
			SQLiteCommand PrepareGetToDoCommand()
			{
				var command = Connection.CreateCommand();
				command.CommandText = @"SELECT [RecordID], [PairID], [DirectoryID], [Name], [OldName], [Op], [Size], [LastWriteTime], [IsDirectory], [ErrorID], [ConflictType], [ResolutionType], [TempName], [TempOffset], [TempOp], [TempSize], [TempLastWriteTime], [PendingSince], [ConflictID] FROM [ToDo] WHERE [RecordID] = @RecordID;";
				command.AddInt64Param("@RecordID");
				command.Prepare();
				return command;
			}


			/// <summary>
			/// Uses the same column list as the RecordID query, so the same ordinals apply.
			/// </summary>
			SQLiteCommand PrepareGetToDoByNameCommand()
			{
				var command = Connection.CreateCommand();
				command.CommandText = @"SELECT [RecordID], [PairID], [DirectoryID], [Name], [OldName], [Op], [Size], [LastWriteTime], [IsDirectory], [ErrorID], [ConflictType], [ResolutionType], [TempName], [TempOffset], [TempOp], [TempSize], [TempLastWriteTime], [PendingSince], [ConflictID] FROM [ToDo] WHERE [PairID]=@PairID AND [DirectoryID]=@DirectoryID AND [Name]=@Name;";
				command.AddInt64Param("@PairID");
				command.AddInt64Param("@DirectoryID");
				command.AddStringParam("@Name", 255);
				command.Prepare();
				return command;
			}
			

			/// <summary>
			/// Completing an item deletes its row outright.
			/// </summary>
			SQLiteCommand PrepareSetToDoAsDoneCommand()
			{
				var command = Connection.CreateCommand();
				command.Transaction = Transaction;
				command.CommandText = @"DELETE FROM [ToDo] WHERE [RecordID] = @RecordID;";
				command.AddInt64Param("@RecordID");
				command.Prepare();
				Add(command);
				return command;
			}


			/// <summary>
			/// Deletes every row of a pair that carries the given Op.
			/// </summary>
			SQLiteCommand PrepareClearPendingItemDeletesCommand()
			{
				var command = Connection.CreateCommand();
				command.Transaction = Transaction;
				command.CommandText = @"DELETE FROM [ToDo] WHERE [PairID]=@PairID AND [Op]=@Op;";
				command.AddInt64Param("@PairID");
				command.AddInt32Param("@Op");
				command.Prepare();
				Add(command);
				return command;
			}


			/// <summary>
			/// One command runs two statements. The insert adds the row with PendingSince set to
			/// CURRENT_TIMESTAMP, which SQLite gives in UTC, and is ignored if the row exists. The
			/// update then rewrites size, time, op and conflict fields, so name, directory, old
			/// name, kind and PendingSince keep their first values.
			/// </summary>
			SQLiteCommand PrepareSetToDoCommand()
			{
				var command = Connection.CreateCommand();
				command.Transaction = Transaction;
				command.CommandText = @"INSERT OR IGNORE INTO [ToDo] ([RecordID], [PairID], [DirectoryID], [Name], [OldName], [Size], [LastWriteTime], [IsDirectory], [Op], [ConflictID], [ConflictType], [ResolutionType], [PendingSince]) VALUES (@RecordID, @PairID, @DirectoryID, @Name, @OldName, @Size, @LastWriteTime, @IsDirectory, @Op, @ConflictID, @ConflictType, @ResolutionType, CURRENT_TIMESTAMP); UPDATE [ToDo] SET [Size]=@Size, [LastWriteTime]=@LastWriteTime, [Op]=@Op, [ConflictID]=@ConflictID, [ConflictType]=@ConflictType, [ResolutionType]=@ResolutionType WHERE [RecordID]=@RecordID";
				command.AddInt64Param("@RecordID");
				command.AddInt64Param("@PairID");
				command.AddInt64Param("@DirectoryID");
				command.AddStringParam("@Name", 255);
				command.AddStringParam("@OldName", 255);
				command.AddInt64Param("@Size");
				command.AddInt32Param("@LastWriteTime");
				command.AddBoolParam("@IsDirectory");
				command.AddInt32Param("@Op");
				command.AddInt64Param("@ConflictID");
				command.AddInt32Param("@ConflictType");
				command.AddInt32Param("@ResolutionType");
				command.Prepare();
				Add(command);
				return command;
			}


			/// <summary>
			/// Only the temp columns change; every other column is left as it is.
			/// </summary>
			SQLiteCommand PrepareSetToDoTempInfoCommand()
			{
				var command = Connection.CreateCommand();
				command.Transaction = Transaction;
				command.CommandText = @"UPDATE [ToDo] SET [TempName]=@TempName, [TempOffset]=@TempOffset, [TempOp]=@TempOp, [TempSize]=@TempSize, [TempLastWriteTime]=@TempLastWriteTime WHERE [RecordID]=@RecordID;";
				command.AddInt64Param("@RecordID");
				command.AddStringParam("@TempName", 255);
				command.AddInt64Param("@TempOffset");
				command.AddInt32Param("@TempOp");
				command.AddInt64Param("@TempSize");
				command.AddInt32Param("@TempLastWriteTime");
				command.Prepare();
				Add(command);
				return command;
			}
		

			/// <summary>
			/// A non-zero ErrorID moves the row from GetHighestPriorityToDo to GetToDoErrors,
			/// unless the row is also in conflict.
			/// </summary>
			SQLiteCommand PrepareSetToDoErrorCommand()
			{
				var command = Connection.CreateCommand();
				command.Transaction = Transaction;
				command.CommandText = @"UPDATE [ToDo] SET [ErrorID]=@ErrorID WHERE [RecordID]=@RecordID;";
				command.AddInt64Param("@RecordID");
				command.AddInt64Param("@ErrorID");
				command.Prepare();
				Add(command);
				return command;
			}


			/// <summary>
			/// Runs the same statement as the SetToDoAsDone command, kept as a separate command.
			/// </summary>
			SQLiteCommand PrepareDeleteToDoCommand()
			{
				var command = Connection.CreateCommand();
				command.Transaction = Transaction;
				command.CommandText = @"DELETE FROM [ToDo] WHERE [RecordID]=@RecordID;";
				command.AddInt64Param("@RecordID");
				command.Prepare();
				Add(command);
				return command;
			}
			#endregion ToDo


			#region Directory
			/// <summary>
			/// Looks up a directory by name under a parent; top-level names use parent -1.
			/// </summary>
			SQLiteCommand PrepareSelectDirectoryIdCommand()
			{
				var command = Connection.CreateCommand();
				command.CommandText = @"SELECT [DirectoryID] FROM [Directories] WHERE [Name]=@Name AND [DirectoryParentID]=@DirectoryParentID;";
				command.AddStringParam("@Name", 255);
				command.AddInt64Param("@DirectoryParentID");
				command.Prepare();
				return command;
			}


			/// <summary>
			/// Gives the parent link and name of one directory; GetDirectory follows these links
			/// upward.
			/// </summary>
			SQLiteCommand PrepareSelectDirectoryCommand()
			{
				var command = Connection.CreateCommand();
				command.CommandText = @"SELECT [DirectoryParentID], [Name] FROM [Directories] WHERE [DirectoryID]=@DirectoryID;";
				command.AddInt64Param("@DirectoryID");
				command.Prepare();
				return command;
			}


			SQLiteCommand PrepareInsertDirectoryCommand()
			{
				var command = Connection.CreateCommand();
				command.Transaction = Transaction;
				command.CommandText = @"INSERT OR IGNORE INTO [Directories] ([DirectoryParentID], [Name]) VALUES (@DirectoryParentID, @Name);";
				command.AddInt64Param("@DirectoryParentID");
				command.AddStringParam("@Name", 255);
				command.Prepare();
				Add(command);
				return command;
			}


			/// <summary>
			/// Returns the new row's ID. When the insert adds no row, a NullReferenceException is
			/// thrown instead.
			/// </summary>
			long InsertDirectory(string name, long parentID)
			{
				InsertDirectoryCommand.Parameters["@DirectoryParentID"].Value = parentID;
				InsertDirectoryCommand.Parameters["@Name"].Value = name;
				if (InsertDirectoryCommand.ExecuteNonQuery() != 0) {
					return Connection.LastInsertRowId;
				}
				throw new NullReferenceException();
			}


			long GetDirectoryID(string name, long parentID)
			{
				SelectDirectoryIdCommand.Parameters["@DirectoryParentID"].Value = parentID;
				SelectDirectoryIdCommand.Parameters["@Name"].Value = name;
				var directoryID = SelectDirectoryIdCommand.GetInt64(-1);
				if (directoryID == -1) {
					directoryID = InsertDirectory(name, parentID);
				}
				return directoryID;
			}


			/// <summary>
			/// Uses the same walk as the journal version, on the Directories table. Each token is
			/// looked up or created under the previous ID, starting from -1, and an empty sequence
			/// returns -1.
			/// </summary>
			public long GetDirectoryID(IEnumerable<string> tokens)
			{
				var parentID = -1L;
				foreach (var token in tokens) {
					parentID = GetDirectoryID(token, parentID);
				}
				return parentID;
			}


			/// <summary>
			/// Rebuilds a path by following parent links upward and putting each name in front of
			/// the text built so far. With rows 5 (parent -1, name docs\) and 9 (parent 5, name
			/// img\), id 9 gives img\, then docs\img\, then stops at -1. A negative id gives an
			/// empty string.
			/// </summary>
			public string GetDirectory(long id)
			{
				var result = new StringBuilder();
				while (id >= 0L) {
					SelectDirectoryCommand.Parameters["@DirectoryID"].Value = id;
					using (var reader = SelectDirectoryCommand.ExecuteReader(CommandBehavior.SingleRow)) {
						// Reset first so that a missing row ends the loop instead of querying the
						// same ID again.
						id = -1L;
						if (reader.Read()) {
							id = reader.GetInt64(0);
							result.Insert(0, reader.GetString(1));
						}
					}
				}
				return result.ToString();
			}
			#endregion Directory


			#region Done
			SQLiteCommand PrepareGetDoneCommand()
			{
				var command = Connection.CreateCommand();
				command.CommandText = @"SELECT [Size], [LastWriteTime] FROM [Done] WHERE [PairID]=@PairID AND [DirectoryID]=@DirectoryID AND [Name]=@Name;";
				command.AddInt64Param("@PairID");
				command.AddInt64Param("@DirectoryID");
				command.AddStringParam("@Name", 255);
				command.Prepare();
				return command;
			}


			/// <summary>
			/// Insert and update run in one command, matched on pair, directory and name, so the
			/// stored size and time end up as given whether or not the row existed.
			/// </summary>
			SQLiteCommand PrepareSetDoneCommand()
			{
				var command = Connection.CreateCommand();
				command.Transaction = Transaction;
				command.CommandText = @"INSERT OR IGNORE INTO [Done] ([PairID], [DirectoryID], [Name], [Size], [LastWriteTime]) VALUES (@PairID, @DirectoryID, @Name, @Size, @LastWriteTime);"
                    + @"UPDATE [Done] SET [Size] = @Size, [LastWriteTime] = @LastWriteTime WHERE [PairID] = @PairID AND [DirectoryID] = @DirectoryID AND [Name] = @Name;";
				command.AddInt64Param("@PairID");
				command.AddInt64Param("@DirectoryID");
				command.AddStringParam("@Name", 255);
				command.AddInt64Param("@Size");
				command.AddInt32Param("@LastWriteTime");
				command.Prepare();
				Add(command);
				return command;
			}


			/// <summary>
			/// Outputs are zeroed first and stay zero on a miss. Size is stored signed and cast
			/// back to ulong, and the time is stored as a 32-bit value cast back to uint.
			/// </summary>
			public bool GetDone(long pairID, long directoryID, string name, ref ulong size, ref uint modified)
			{
				var result = false;
				size = 0UL;
				modified = 0U;
				GetDoneCommand.Parameters["@PairID"].Value = pairID;
				GetDoneCommand.Parameters["@DirectoryID"].Value = directoryID;
				GetDoneCommand.Parameters["@Name"].Value = name;
				using (var reader = GetDoneCommand.ExecuteReader(CommandBehavior.SingleRow)) {
					if (reader.Read()) {
						size = (ulong) reader.GetInt64(0);
						modified = (uint) reader.GetInt32(1);
						result = true;
					}
				}
				return result;
			}


			/// <summary>
			/// Runs the combined insert and update; true when ExecutePrepared reports a non-zero
			/// result.
			/// </summary>
			public bool SetDone(long pairID, long directoryID, string name, ulong size, uint modified)
			{
				SetDoneCommand.Parameters["@PairID"].Value = pairID;
				SetDoneCommand.Parameters["@DirectoryID"].Value = directoryID;
				SetDoneCommand.Parameters["@Name"].Value = name;
				SetDoneCommand.Parameters["@Size"].Value = size;
				SetDoneCommand.Parameters["@LastWriteTime"].Value = modified;
				return SetDoneCommand.ExecutePrepared() != 0;
			}
			#endregion Done


			#region ToDos
			/// <summary>
			/// Deletes the to-do row; true when a row existed.
			/// </summary>
			public bool SetToDoAsDone(long recordID)
			{
				SetToDoAsDoneCommand.Parameters["@RecordID"].Value = recordID;
				return SetToDoAsDoneCommand.ExecuteNonQuery() != 0;
			}


			public void UpdateToDoCounts()
			{
				UpdateToDoCountsCommand.ExecuteNonQuery();
			}


			/// <summary>
			/// A null or empty OldName is stored as an empty string. The item supplies RecordID, so
			/// a second call with the same RecordID updates that row instead of adding one.
			/// </summary>
			public bool SetToDo(IToDoItem item)
			{
				SetToDoCommand.Parameters["@RecordID"].Value = item.RecordID;
				SetToDoCommand.Parameters["@PairID"].Value = item.PairID;
				SetToDoCommand.Parameters["@DirectoryID"].Value = item.DirectoryID;
				SetToDoCommand.Parameters["@Name"].Value = item.Name;
				SetToDoCommand.Parameters["@OldName"].Value = string.IsNullOrEmpty(item.OldName) ? string.Empty : item.OldName;
				SetToDoCommand.Parameters["@Size"].Value = item.Size;
				SetToDoCommand.Parameters["@LastWriteTime"].Value = item.LastWriteTime;
				SetToDoCommand.Parameters["@IsDirectory"].Value = item.IsDirectory;
				SetToDoCommand.Parameters["@Op"].Value = item.Op;
				SetToDoCommand.Parameters["@ConflictID"].Value = item.ConflictID;
				SetToDoCommand.Parameters["@ConflictType"].Value = item.ConflictType;
				SetToDoCommand.Parameters["@ResolutionType"].Value = item.ResolutionType;
				return SetToDoCommand.ExecutePrepared() != 0;
			}


			/// <summary>
			/// Only PairID and Op of the item are used. Every to-do row of that pair with the same
			/// Op is deleted, including the item's own row if it is stored.
			/// </summary>
			public void ClearPendingItemDeletes(IToDoItem item)
			{
				ClearPendingItemDeletesCommand.Parameters["@PairID"].Value = item.PairID;
				ClearPendingItemDeletesCommand.Parameters["@Op"].Value = item.Op;
				ClearPendingItemDeletesCommand.ExecuteNonQuery();
			}
			


			/// <summary>
			/// A null or empty TempName is stored as empty; returns false when no row has the
			/// item's RecordID.
			/// </summary>
			public bool SetToDoTempInfo(IToDoItem item)
			{
				SetToDoTempInfoCommand.Parameters["@RecordID"].Value = item.RecordID;
				SetToDoTempInfoCommand.Parameters["@TempName"].Value = string.IsNullOrEmpty(item.TempName) ? string.Empty : item.TempName;
				SetToDoTempInfoCommand.Parameters["@TempOffset"].Value = item.TempOffset;
				SetToDoTempInfoCommand.Parameters["@TempOp"].Value = item.TempOp;
				SetToDoTempInfoCommand.Parameters["@TempSize"].Value = item.TempSize;
				SetToDoTempInfoCommand.Parameters["@TempLastWriteTime"].Value = item.TempLastWriteTime;
				return SetToDoTempInfoCommand.ExecuteNonQuery() != 0;
			}


			public bool SetToDoError(long recordID, long errorID)
			{
				SetToDoErrorCommand.Parameters["@RecordID"].Value = recordID;
				SetToDoErrorCommand.Parameters["@ErrorID"].Value = errorID;
				return SetToDoErrorCommand.ExecuteNonQuery() != 0;
			}


			public bool DeleteToDo(long recordID)
			{
				DeleteToDoCommand.Parameters["@RecordID"].Value = recordID;
				return DeleteToDoCommand.ExecuteNonQuery() != 0;
			}


			/// <summary>
			/// Zero defaults remain for any count row that is missing, and rows other than IDs 0
			/// and 1 are skipped. Byte totals are stored signed and cast to ulong.
			/// </summary>
			public void GetToDoCounts(out long actualCount, out long runningCount, out ulong actualBytes, out ulong runningBytes)
			{
				actualCount = runningCount = 0L;
				actualBytes = runningBytes = 0UL;
				int id;
				using (var reader = GetToDoCountsCommand.ExecuteReader()) {
					while (reader.Read()) {
						id = reader.GetInt32(0);
						switch (id) {
						case 0:
							actualCount = reader.GetInt64(1);
							actualBytes = (ulong) reader.GetInt64(2);
							break;
						case 1:
							runningCount = reader.GetInt64(1);
							runningBytes = (ulong) reader.GetInt64(2);
							break;
						}
					}
				}
			}


			public bool GetToDo(long recordID, out IToDoItem item)
			{
				var result = false;
				item = null;
				GetToDoCommand.Parameters["@RecordID"].Value = recordID;
				using (var reader = GetToDoCommand.ExecuteReader(CommandBehavior.SingleRow)) {
					if (reader.Read()) {
						item = new ToDoItem() {
							RecordID = reader.GetInt64(0),
							PairID = reader.GetInt64(1),
							DirectoryID = reader.GetInt64(2),
							Name = reader.GetString(3),
							OldName = reader.IsDBNull(4) ? null : reader.GetString(4),
							Op = (ToDoOps)reader.GetInt32(5),
							Size = (ulong)reader.GetInt64(6),
							LastWriteTime = (uint)reader.GetInt32(7),
							IsDirectory = reader.GetBoolean(8),
							ErrorID = reader.GetInt64(9),
							ConflictID = reader.GetInt64(18),
							ConflictType = (ConflictTypes)reader.GetInt32(10),
							ResolutionType = (ResolutionTypes)reader.GetInt32(11),
							TempName = reader.IsDBNull(12) ? null : reader.GetString(12),
							TempOffset = (ulong) reader.GetInt64(13),
							TempOp = (ToDoOps)reader.GetInt32(14),
							TempSize = (ulong)reader.GetInt64(15),
							TempLastWriteTime = (uint)reader.GetInt32(16),
                            PendingSince = reader.IsDBNull(17) ? DateTime.MinValue : DateTime.SpecifyKind(reader.GetDateTime(17), DateTimeKind.Utc)
						};
						result = true;
					}
				}
				return result;
			}


			/// <summary>
			/// Uses the same mapping as the RecordID lookup, keyed on pair, directory and name;
			/// SingleRow means only the first matching row is read.
			/// </summary>
			public bool GetToDo(long pairID, long directoryID, string name, out IToDoItem item)
			{
				var result = false;
				item = null;
				GetToDoByNameCommand.Parameters["@PairID"].Value = pairID;
				GetToDoByNameCommand.Parameters["@DirectoryID"].Value = directoryID;
				GetToDoByNameCommand.Parameters["@Name"].Value = name;
				using (var reader = GetToDoByNameCommand.ExecuteReader(CommandBehavior.SingleRow)) {
					if (reader.Read()) {
						item = new ToDoItem() {
							RecordID = reader.GetInt64(0),
							PairID = reader.GetInt64(1),
							DirectoryID = reader.GetInt64(2),
							Name = reader.GetString(3),
							OldName = reader.IsDBNull(4) ? null : reader.GetString(4),
							Op = (ToDoOps)reader.GetInt32(5),
							Size = (ulong)reader.GetInt64(6),
							LastWriteTime = (uint)reader.GetInt32(7),
							IsDirectory = reader.GetBoolean(8),
							ErrorID = reader.GetInt64(9),
							ConflictID = reader.GetInt64(18),
							ConflictType = (ConflictTypes)reader.GetInt32(10),
							ResolutionType = (ResolutionTypes)reader.GetInt32(11),
							TempName = reader.IsDBNull(12) ? null : reader.GetString(12),
							TempOffset = (ulong)reader.GetInt64(13),
							TempOp = (ToDoOps)reader.GetInt32(14),
							TempSize = (ulong)reader.GetInt64(15),
							TempLastWriteTime = (uint)reader.GetInt32(16),
                            PendingSince = reader.IsDBNull(17) ? DateTime.MinValue : DateTime.SpecifyKind(reader.GetDateTime(17), DateTimeKind.Utc)
                        };
						result = true;
					}
				}
				return result;
			}


			/// <summary>
			/// A result of -1 is treated as no runnable item.
			/// </summary>
			public bool GetHighestPriorityToDo(out long recordID)
			{
				recordID = GetHighestPriorityToDoCommand.GetInt64(-1);
				return recordID != -1;
			}


			public IEnumerable<long> GetToDoErrors()
			{
				var result = Enumerable.Empty<long>();
				using(var reader = GetToDoErrorsCommand.ExecuteReader()) {
					result = reader.Cast<IDataRecord>().Select(x => x.GetInt64(0)).ToArray();
				}
				return result;
			}


			public IEnumerable<long> GetToDoConflictsWithResolutions()
			{
				var result = Enumerable.Empty<long>();
				using(var reader = GetToDoConflictsCommand.ExecuteReader()) {
					result = reader.Cast<IDataRecord>().Select(x => x.GetInt64(0)).ToArray();
				}
				return result;
			}


			/// <summary>
			/// Any open transaction is rolled back first. All table names are then read from
			/// sqlite_master into an array, which closes that reader before any DROP runs. Each
			/// drop is tried on its own, and failures are ignored.
			/// </summary>
			public void DropAll()
			{
				RollbackTransaction();
				using (var command = Connection.CreateCommand()) {
					command.CommandText = @"SELECT * FROM sqlite_master WHERE type='table'";
					var tables = Enumerable.Empty<string>();
					using (SQLiteDataReader reader = command.ExecuteReader()) {
						// The name is read by column name tbl_name, so the column order of
						// sqlite_master does not matter.
						tables = reader.Cast<IDataRecord>().Select(x => x.GetString(x.GetOrdinal("tbl_name"))).ToArray();
					}
					foreach (var table in tables) {
						// The name goes straight into the statement text, because SQL cannot bind
						// table names as parameters.
						command.CommandText = @"DROP TABLE IF EXISTS " + table;
						try {
							command.ExecuteNonQuery();
						} catch (Exception) { }
					}
				}
			}
			#endregion ToDos
		}
	}
}
