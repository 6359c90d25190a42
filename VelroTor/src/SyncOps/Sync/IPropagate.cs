/*
 * The to-do queue between the change finders and the transfer loop. ItemNew, ItemChange and
 * ItemDelete add items, GetNextItem hands them out, and SetItemDone, RemoveItem and SetToDoError
 * settle them. ItemsAvailable is set for a loop that has first signalled WantItemsAvailable.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

using WDManifest;

using WDOrionAPI.Common;
using WDOrionAPI.OrionSDK;

using WDTransport.Factories;
using WDTransport.Functions;

using WDOrionAPI;

namespace VelroTor.SyncOps.Sync
{
    #region Interfaces

    public interface IPropagate
    {
        #region Properties

        AutoResetEvent ItemsAvailable { get; }
        ManualResetEvent WantItemsAvailable { get; }
        String FriendlyName { set; }
        INotifyEvents NotifyEvents { set; }
        IFileManifest Manifest { get; set; }
        ISyncLog SyncLog { set; }
        #endregion

        #region Functions

        Int64 GetDirectoryID(IEnumerable<String> tokens);
        String GetDirectory(Int64 id);
        void DelCursor(String path);
        void SetCursor(String path, String cursor, String filesHash, String foldersHash);
        void ItemNew(IToDoItem item, IToDoItem itemRef);
        void ItemChange(IToDoItem item, IToDoItem itemRef);
        void ItemDelete(IToDoItem item, IToDoItem itemRef);        
        /// <summary>
        /// In Propagate, ofY is the larger of the queued and running counts, and x is ofY minus the
        /// queued count plus one. For example, 10 running and 4 queued give 7 of 10.
        /// </summary>
        Boolean GetNextItem(out IToDoItem item, out Int64 x, out Int64 ofY);
        void UpdateItem(IToDoItem item);        
        void SetItemDone(IToDoItem item);
        void RemoveItem(IToDoItem item);
        void SetToDoError(IToDoItem item);
        void SetToDoTempInfo(IToDoItem item);
        Int64 Pending { get; }
        IEnumerable<IToDoItem> GetToDoErrors();
        TimeSpan DeleteThreshold { get; set; }
        Boolean CheckDeleteThreshold(TimeSpan span);
        #endregion
    }    

    #endregion    
}
