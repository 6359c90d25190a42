/*
 * Maps one sync pair entry of a .NET configuration section to typed properties, each reading and
 * writing its own attribute through the ConfigurationElement indexer.
 */
namespace VelroTor.SyncInfo.Configuration
{
    using System;
    using System.Configuration;

    /// <summary>
    /// One sync pair of a device in SyncInfo.config: the local folder (as shown and as used) and
    /// the folder on the device.
    /// </summary>
    public class SyncPairElement : ConfigurationElement
    {
        #region properties
        /// <summary>
        /// The attribute is required and marked as the element's key, so loading fails when it is
        /// absent.
        /// </summary>
        [ConfigurationProperty("sourceDisplayFolder", IsRequired = true, IsKey = true)]
        public String SourceDisplayFolder
        {
            get { return (String)this["sourceDisplayFolder"]; }
            set { this["sourceDisplayFolder"] = value; }
        }

        /// <summary>
        /// With this DefaultValue, a missing attribute reads as an empty string rather than null.
        /// </summary>
        [ConfigurationProperty("sourceFolder", DefaultValue = "")]
        public String SourceFolder
        {
            get { return (String)this["sourceFolder"]; }
            set { this["sourceFolder"] = value; }
        }

        [ConfigurationProperty("destinationFolder", DefaultValue = "")]
        public String DestinationFolder
        {
            get { return (String)this["destinationFolder"]; }
            set { this["destinationFolder"] = value; }
        }

        /// <summary>
        /// When the attribute is absent, CanDelete reads true, so deletes stay allowed unless the
        /// config sets it to false.
        /// </summary>
        [ConfigurationProperty("canDelete", DefaultValue = true)]
        public Boolean CanDelete
        {
            get { return (Boolean)this["canDelete"]; }
            set { this["canDelete"] = value; }
        }
        #endregion
    }
}
