namespace TaskScheduler
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// TypeIdentifier makes the interface match by its Guid; Id is reached through IDispatch under
    /// DispId 1.
    /// </summary>
    [ComImport, Guid("BAE54997-48B1-4CBE-9965-D6BE263EBEA4"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IAction
    {
        string Id
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
