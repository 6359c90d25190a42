/*
 * Contract for comparing a directory's current items with a recorded set per pair and directory
 * tokens, reporting added, deleted and changed items, and for recording the current set.
 */
using System;
using System.Collections.Generic;
using WDTransport.Functions;

namespace WDManifest
{
    public interface IJournalCache
    {
        void GetChanges(Int64 pairID, IFolder folder, IEnumerable<string> directoryTokens, IEnumerable<IItem> currentDirectoryItems, out IEnumerable<IItem> itemsAdded, out IEnumerable<IItem> itemsDeleted, out IEnumerable<IItem> itemsChanged);
        void SetCurrent(Int64 pairID, IEnumerable<string> directoryTokens, IEnumerable<IItem> currentDirectoryItems);
    }
}
