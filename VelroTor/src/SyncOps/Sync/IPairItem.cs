/*
 * Holds the left and the right item of one synced pair, both settable.
 */
using WDTransport.Functions;
using WDManifest;

namespace VelroTor.SyncOps.Sync
{
    public interface IPairItem
    {
        #region Properties
       
        IItem LeftItem { get; set; }
        IItem RightItem { get; set; }
                
        #endregion
    }
}
