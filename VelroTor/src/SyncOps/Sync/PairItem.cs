using VelroTor.SyncOps.Sync;
namespace VelroTor.SyncOps.Sync
{
    /// <summary>
    /// Simple class to help manage a pair of objects (think left/right or dgsource/dgitem).
    /// </summary>
    public class PairItem : IPairItem
    {
        public WDTransport.Functions.IItem LeftItem { get; set; }

        public WDTransport.Functions.IItem RightItem { get; set; }

        /// <summary>
        /// Stores both items as given, with no null check, so either side may be null when a pair
        /// has only one item.
        /// </summary>
        public PairItem(WDTransport.Functions.IItem leftItem, WDTransport.Functions.IItem rightItem) {
            LeftItem = leftItem;
            RightItem = rightItem;
        }
    }// PairItem
}// VelroTor.SyncOps.Sync
