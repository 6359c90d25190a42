namespace TaskScheduler
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Called through IDispatch, so only the DispIds must match the COM interface.
    /// </summary>
    [ComImport, Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITaskService
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1)]
        ITaskFolder GetFolder([In, MarshalAs(UnmanagedType.BStr)] string Path);

        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(3)]
        ITaskDefinition NewTask([In] uint flags);

        /// <summary>
        /// Missing arguments connect to the local machine as the current user.
        /// </summary>
        [DispId(4)]
        void Connect([In, Optional, MarshalAs(UnmanagedType.Struct)] object serverName, [In, Optional, MarshalAs(UnmanagedType.Struct)] object user, [In, Optional, MarshalAs(UnmanagedType.Struct)] object domain, [In, Optional, MarshalAs(UnmanagedType.Struct)] object password);
    }
}
