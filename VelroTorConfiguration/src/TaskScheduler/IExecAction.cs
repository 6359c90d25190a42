namespace TaskScheduler
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, Guid("4C3D624D-FD6B-49A3-B9B7-09CB3CD3F047"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IExecAction : IAction
    {
        /// <summary>
        /// Each property's getter and setter share one DispId, so late-bound callers reach the same
        /// member either way.
        /// </summary>
        string Id
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Strings cross as BSTRs in both directions; the setter's In marking means the value is
        /// passed only into COM.
        /// </summary>
        string Path
        {
            [DispId(10)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(10)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        string WorkingDirectory
        {
            [DispId(12)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(12)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
