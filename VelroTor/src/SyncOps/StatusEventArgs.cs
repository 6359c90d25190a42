using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ServiceModel;

namespace VelroTor.SyncOps
{
 /// <summary>
 /// Object that is sent as part of Status events
 /// 
 /// </summary>
    public class StatusEventArgs : EventArgs {
        
        /// <summary>
        /// name of mailslot, or other sync operation being monitored
        ///         </summary>
        public readonly string MailSlot;
    
        /// <summary>
        /// unique identifier for the session the status corresponds to
        ///         </summary>
        public readonly string MailboxID;
    
        /// <summary>
        /// type of status being reported
        ///         </summary>
        public readonly StatusType StatusType;
        
        /// <summary>
        /// list of additional parameters that were included
        ///         </summary>
        public readonly List<object> Values;
        
        /// <summary>
        /// whether the value should be persisted in a history list or not
        ///         </summary>
        public readonly bool Persist;
        /// <summary>
        /// Use this overload when the caller decides whether the report goes into the history list.
        /// </summary>
        public StatusEventArgs
        (
            string mailboxid,
            StatusType statusType,
            object[] values,
            bool persist
        )
        {
            MailboxID = mailboxid;
            this.StatusType = statusType;
            // A null array becomes an empty list, so listeners can read Values without a null
            // check. Otherwise the entries are copied into a new list, so later changes to the
            // caller's array do not show up here.
            Values = (values == null ? new List<object>() : new List<object>(values));
            Persist = persist;
        }

        /// <summary>
        /// This overload is for reports that are never kept in the history list, so Persist is
        /// always false.
        /// </summary>
        public StatusEventArgs(string mailboxid, StatusType statusType, Object[] values)
        {
            MailboxID = mailboxid;
            this.StatusType = statusType;
            Values = (values == null ? new List<object>() : new List<object>(values));
            Persist = false;
        }
    
    }
}
