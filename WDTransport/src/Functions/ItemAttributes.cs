namespace WDTransport.Functions
{
    using System;

    /// <summary>
    /// The attributes of an item. The values are those of the file system's own attributes, so
    /// an attribute value read from a file system converts as is.
    /// </summary>
    [Flags]
    public enum ItemAttributes
    {
        /// <summary>The item is a folder</summary>
        Directory = 0x10,

        /// <summary>A file with no other attributes</summary>
        Normal = 0x80
    }
}
