namespace TaskScheduler
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, Guid("416D8B73-CB41-4EA1-805C-9BE9A5AC4A74"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IRegistrationInfo
    {
        /// <summary>
        /// DispIds 1 and 2 must match the COM interface, since dispatch calls find members by these
        /// numbers, not names.
        /// </summary>
        string Description
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        string Author
        {
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(2)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
