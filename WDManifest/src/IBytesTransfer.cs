/*
 * Byte totals for one hour, keyed by host type; SetBytes records one host's value.
 */
using System;
using System.Collections.Generic;

namespace WDManifest
{
    public interface IBytesTransfer
    {
        String Hour { get; set; }
        Dictionary<HostTypes, UInt64> HostTypeBytes { get; set; }

        void SetBytes(HostTypes hostType, UInt64 bytes);
    }
}
