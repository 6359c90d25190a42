namespace TaskScheduler
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, Guid("8CFAC062-A080-4C15-9A88-AA7C2AF80DFC"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITaskFolder
    {
        /// <summary>
        /// Registers the task; a null path lets the scheduler name it. Gives the registered task.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(11)]
        object RegisterTaskDefinition([In, MarshalAs(UnmanagedType.BStr)] string Path, [In, MarshalAs(UnmanagedType.Interface)] ITaskDefinition pDefinition, [In] int flags, [In, MarshalAs(UnmanagedType.Struct)] object UserId, [In, MarshalAs(UnmanagedType.Struct)] object password, [In] _TASK_LOGON_TYPE LogonType, [In, Optional, MarshalAs(UnmanagedType.Struct)] object sddl);
    }
}
