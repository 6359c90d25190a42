namespace TaskScheduler
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Only the settings this program uses are declared, so the DispIds skip numbers. Each must
    /// still equal the COM interface's own.
    /// </summary>
    [ComImport, Guid("8FD4711D-2D02-4C8C-87E3-EFF699DE127E"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITaskSettings
    {
        bool StopIfGoingOnBatteries
        {
            [DispId(7)]
            get;
            [DispId(7)]
            [param: In]
            set;
        }

        bool DisallowStartIfOnBatteries
        {
            [DispId(8)]
            get;
            [DispId(8)]
            [param: In]
            set;
        }

        /// <summary>
        /// Durations are ISO 8601 strings, e.g. "PT0S".
        /// </summary>
        string ExecutionTimeLimit
        {
            [DispId(13)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(13)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Same ISO 8601 duration form. The task counts as expired only once its triggers'
        /// EndBoundary has passed.
        /// </summary>
        string DeleteExpiredTaskAfter
        {
            [DispId(15)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(15)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
