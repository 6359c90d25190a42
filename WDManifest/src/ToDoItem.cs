  using System;
  using System.Threading;
  namespace WDManifest {
    /// <summary>
    /// Structure used to communicate between application logic and storage engine. Each ToDoItem represents
    /// a file or directory in some state of synchronization.
    /// </summary>
    public class ToDoItem : IToDoItem {
      /// <summary>
      /// Accession number of an item in the ToDoList, which is passed to the caller by a RecordedEventArgs. It
      /// should include an earlier RecordID to reestablish the same state when the program restarts.
      /// </summary>
      public long RecordID { get; set; }
      /// <summary>
      /// The corresponding left and right items, as one ToDoItem points to another, share a pairID. The field is
      /// populated by the storage engine.
      /// </summary>
      public long PairID { get; set; }
      /// <summary>
      /// Each directory is identified by a directoryID. Directories are a feature of the ToDoList. Files are a feature
      /// of the file system.
      /// </summary>
      public long DirectoryID { get; set; }
      /// <summary>
      /// This is often the same as the fileSystemInfo.Name, but it could be just the file name, with the path
      /// stored separately.
      /// </summary>
      public string Name { get; set; }
      /// <summary>
      /// When a file is moved or renamed, its former name is kept here.
      /// </summary>
      public string OldName { get; set; }
      /// <summary>
      /// FileSystemInfo.Length.
      /// </summary>
      public ulong Size { get; set; }
      /// <summary>
      /// FileSystemInfo.LastWriteTimeUtc. If 0,NA.
      /// </summary>
      public uint LastWriteTime { get; set; }
      /// <summary>
      /// Indicating whether it corresponds to a directory, in the ToDoItem.
      /// </summary>
      public bool IsDirectory { get; set; }
      /// <summary>
      /// Indicator of the device that was the source of a directory entry.
      /// </summary>
      public HostTypes HostType { get; set; }
      /// <summary>
      /// The operation requested.
      /// </summary>
      public ToDoOps Op { get; set; }
      /// <summary>
      /// The original operation.
      /// </summary>
      public ToDoOps ResolutionOp { get; set; }
      /// <summary>
      /// In cases where a user interface is called, errorID is initialized to point to tile GUID and/or
      /// button array that it contains. Both peers may ask a user interface to resolve an issue. The issue
      /// should hang around until the user has confirmed the answer.
      /// </summary>
      public long ErrorID { get; set; }
      /// <summary>
      /// A transaction ceases to advance after worker function produces a non-zero conflictID. That value is
      /// supplied by methods in the Conflict dll without the worker's knowledge.
      /// </summary>
      public long ConflictID { get; set; }
      /// <summary>
      /// The nature of the conflict.
      /// </summary>
      public ConflictTypes ConflictType { get; set; }
      /// <summary>
      /// The nature of the correction undertaken by the user in response to the conflict.
      /// </summary>
      public ResolutionTypes ResolutionType { get; set; }
      /// <summary>
      /// In the conflict situation where the dannote stream gets to the client before the file, tempName is set to
      /// point to the outstanding file.
      /// </summary>
      public string TempName { get; set; }
      /// <summary>
      /// File offset against which to attach data transferred.
      /// </summary>
      public ulong TempOffset { get; set; }
      /// <summary>
      /// Operation to take on the specified file prior to the transfer.
      /// </summary>
      public ToDoOps TempOp { get; set; }
      /// <summary>
      /// Anticipated size of the write or size expected of the file after the transfer.
      /// </summary>
      public ulong TempSize { get; set; }
      /// <summary>
      /// Anticipated modified date of the file after the transfer.
      /// </summary>
      public uint TempLastWriteTime { get; set; }
      /// <summary>
      /// Read off the file system at the time it is scanned is updated in the ToDoItem.
      /// </summary>
      public bool Recorded { get; set; }
      /// <summary>
      /// Read off the file system at the time of scan.
      /// </summary>
      public ulong RecordedSize { get; set; }
      /// <summary>
      /// Read off the file system at the time of scan.
      /// </summary>
      public uint RecordedLastWriteTime { get; set; }
      /// <summary>
      /// A (positive) non-zero value is appended when a request to delete an item is sent to the worker
      /// function, when the item has not yet reached (wasn't found in) the ToDoList.
      /// </summary>
      public DateTime PendingSince { get; internal set; }

      /// <summary>
      /// RecordID seeds come from clock ticks offset by 0, 5, 50 and 100 years, so live changes get
      /// the largest IDs, then scanned items, then directory deletions, then file deletions.
      /// Ordering by RecordID therefore puts scanned items and deletions behind live changes, as
      /// long as each band advances by fewer increments than the years between seeds.
      /// </summary>
      static long priority0RecordID = System.DateTime.Now.Ticks;
      static long priority1RecordID = System.DateTime.Now.AddYears(-5).Ticks;
      static long priority2RecordID = System.DateTime.Now.AddYears(-50).Ticks;
      static long priority3RecordID = System.DateTime.Now.AddYears(-100).Ticks;
      /// <summary>
      /// ErrorID and ConflictID share this one counter, so no error number ever equals a conflict
      /// number within a process run. Seeding from Now.Ticks makes a restart start above numbers
      /// handed out earlier, as long as fewer increments were issued than ticks have passed since.
      /// </summary>
      static long notifyID = System.DateTime.Now.Ticks;
      /// <summary>
      /// This constructor may be used by file system events.
      /// </summary>
      public ToDoItem() {
        // Interlocked.Increment keeps IDs unique when file system events arrive on several threads
        // at once; a plain ++ could hand two items the same RecordID.
        RecordID = Interlocked.Increment(ref priority0RecordID);
        // None marks that no resolution has been chosen yet; HostType and Recorded start from the
        // same defaults in every constructor.
        ResolutionOp = ToDoOps.None;
        HostType = HostTypes.Unknown;
        Recorded = false;
        // MinValue stands for "not pending".
        PendingSince = System.DateTime.MinValue;
      }
      /// <summary>
      /// The constructor may be called by DirectoryScan, which needs to create ToDoItems loaded directly from
      /// directory entries. The ToDoItem does not obtain a DirectoryID at this time: the caller is advised to
      /// populate the TempFileSystemInfo structure for later use.
      /// </summary>
      /// <param name="Name">The file or directory's name.</param>
      /// <param name="Op">The requested operation.</param>
      /// <param name="IsDirectory">Indicate whether or not it's a directory.</param>
      public ToDoItem(string Name, ToDoOps Op, bool IsDirectory, bool scanned = false) {
        this.Op = Op;
        this.IsDirectory = IsDirectory;
        this.Name = Name;
        ResolutionOp = ToDoOps.None;
        HostType = HostTypes.Unknown;
        Recorded = false;
        // (on the client) when the list is built from an initial scan, priority items from the file system scan goes
        // at the end of the list
        RecordID = scanned ? Interlocked.Increment(ref priority1RecordID) : Interlocked.Increment(ref priority0RecordID);
        // A delete overrides the scanned/live choice, so deletions always sort after both kinds of
        // change. Directory deletes (priority2, 50 years back) sort ahead of file deletes
        // (priority3, 100 years back).
        if (this.Op == ToDoOps.DeleteLeftItem || this.Op == ToDoOps.DeleteRightItem) {
          if (this.IsDirectory) {
            RecordID = Interlocked.Increment(ref priority2RecordID); // it's a directory
          } else {
            RecordID = Interlocked.Increment(ref priority3RecordID); // it's a file
          }
        }
        PendingSince = System.DateTime.MinValue;
      }
      /// <summary>
      /// This constructor may be used for management calls into the worker function.
      /// </summary>
      /// <param name="item">An IToDoItem.</param>
      public ToDoItem(IToDoItem item) {
        // Copies every field, RecordID included, so the copy keeps its place in the ordering and
        // matches the source item; no new ID is drawn here.
        RecordID = item.RecordID;
        PairID = item.PairID;
        DirectoryID = item.DirectoryID;
        Name = item.Name;
        OldName = item.OldName;
        Size = item.Size;
        LastWriteTime = item.LastWriteTime;
        IsDirectory = item.IsDirectory;
        HostType = item.HostType;
        Op = item.Op;
        ResolutionOp = item.ResolutionOp;
        ErrorID = item.ErrorID;
        ConflictID = item.ConflictID;
        ConflictType = item.ConflictType;
        ResolutionType = item.ResolutionType;
        TempName = item.TempName;
        TempOffset = item.TempOffset;
        TempOp = item.TempOp;
        TempSize = item.TempSize;
        TempLastWriteTime = item.TempLastWriteTime;
        Recorded = item.Recorded;
        RecordedSize = item.RecordedSize;
        RecordedLastWriteTime = item.RecordedLastWriteTime;
        // Only this constructor can set PendingSince from outside the assembly, because the setter
        // is internal.
        PendingSince = item.PendingSince;
      }
      /// <summary>
      /// Creates the ID at most once: an item that already carries an ErrorID keeps it, so every
      /// peer and interface tile referring to it stays linked. Calling it again does nothing.
      /// </summary>
      public void CreateErrorID() {
        if (ErrorID == 0) {
          ErrorID = Interlocked.Increment(ref notifyID);
        }
      }
      /// <summary>
      /// Same once-only rule as CreateErrorID. Because a non-zero ConflictID stops the transaction
      /// from advancing, calling this is what halts the item.
      /// </summary>
      public void CreateConflictID() {
        if (ConflictID == 0) {
          ConflictID = Interlocked.Increment(ref notifyID);
        }
      }
      public override string ToString() {
        // Optional parts are left out when empty. oldName appears only when set, conflictID only
        // when non-zero, and tempName/tempOffset only when TempName is set. For example, an item
        // without a conflict prints "op = copyLeft, conflictType = ..." with nothing in between.
        return string.Format("name = {0}{1}, size = {2}, modified = {3}, recordedSize = {4}, recordedModified = {5}, op = {6}{7}, "
          + "conflictType = {8}, resolutionType = {9}, resolutionOp = {10}{11}, recordID = {12}, pairID = {13}, directoryID = {14}.",
          Name, string.IsNullOrEmpty(OldName)?string.Empty:", oldName = " + OldName, 
          Size, LastWriteTime, RecordedSize, RecordedLastWriteTime, 
          Op.ToString(), ConflictID==0L?string.Empty:", conflictID = "+ConflictID, 
          ConflictType.ToString(), ResolutionType.ToString(), ResolutionOp.ToString(), string.IsNullOrEmpty(TempName)?string.Empty:", tempName = "+TempName+", tempOffset = "+TempOffset, 
          RecordID, PairID, DirectoryID);
      }
    }
  }
