using System;
using System.Runtime.Serialization;

namespace VelroTorDataContracts.SyncInfo
{
    /// <summary>
    /// Represents a file/folder copy item
    /// </summary>
    [DataContract]
    public class Item : IItem
    {
        #region IItem Members
        /// <summary>
        /// The name of the item (filename)
        /// </summary>
        [DataMember]
        public String Name { get; set; }
        /// <summary>
        /// The full display path for the local copy child
        /// </summary>
        [DataMember]
        public String LocalCopyDisplayFullPath { get; set; }
        /// <summary>
        /// The full path for the local copy child
        /// </summary>
        [DataMember]
        public String LocalCopyFullPath { get; set; }
        /// <summary>
        /// The path for the local copy child (folder name)
        /// </summary>
        [DataMember]
        public String LocalCopyFolderPath { get; set; }
        /// <summary>
        /// The path for the other copy child (folder name)
        /// </summary>
        [DataMember]
        public String OtherCopyDisplayFolderPath { get; set; }
        /// <summary>
        /// The path for the other copy child (folder name)
        /// </summary>
        [DataMember]
        public String OtherCopyFolderPath { get; set; }
        /// <summary>
        /// The modified date of the local item
        /// </summary>
        [DataMember]
        public DateTime? LocalCopyModified { get; set; }
        /// <summary>
        /// The modified date of the other item
        /// </summary>
        [DataMember]
        public DateTime? OtherCopyModified { get; set; }
        /// <summary>
        /// The size/length of the item in bytes
        /// </summary>
        [DataMember]
        public UInt64 Bytes { get; set; }
        #endregion
    }
}
