namespace TaskScheduler
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.InteropServices;

    [ComImport, Guid("02820E19-7B98-4ED2-B2E8-FDCCCEFF619B"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), DefaultMember("Item")]
    public interface IActionCollection : IEnumerable
    {
        /// <summary>
        /// COM returns the new action as an interface pointer, and TypeIdentifier matches this type
        /// to the interop one by GUID.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(3)]
        IAction Create([In] _TASK_ACTION_TYPE Type);
    }
}
