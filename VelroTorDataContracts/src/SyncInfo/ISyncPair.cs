/*
 * Describes one pairing of a local folder with a remote path, plus its last-synced text and a
 * delete flag.
 */
namespace VelroTorDataContracts.SyncInfo
{
  public interface ISyncPair
  {
    string LocalDisplayPath { get; set; }
    string LocalPath { get; set; }
    string RemotePath { get; set; }
    string LastSynced { get; set; }
    bool CanDelete { get; set; }
  }
}
