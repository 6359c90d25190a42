namespace TaskScheduler
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, Guid("85DF5081-1B24-4F32-878A-D9D14DF4CB77"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITriggerCollection
    {
        /// <summary>
        /// The returned trigger already belongs to the definition; set it up through ITrigger.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(2)]
        ITrigger Create([In] _TASK_TRIGGER_TYPE2 Type);
    }
}
