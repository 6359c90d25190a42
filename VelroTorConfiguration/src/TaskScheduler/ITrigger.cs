namespace TaskScheduler
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Only Id, the boundaries and Enabled are declared; DispIds 2, 5, 6 and 7 must equal the COM
    /// interface's own.
    /// </summary>
    [ComImport, Guid("09941815-EA89-4B5B-89E0-2A773801FAC3"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITrigger
    {
        string Id
        {
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(2)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Boundaries are local times in the sortable form, e.g. "2000-01-02T03:04:05".
        /// </summary>
        string StartBoundary
        {
            [DispId(5)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(5)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Same form as StartBoundary; DateTime.ToString("s") gives it, e.g. "2000-01-02T03:04:05",
        /// with no zone offset.
        /// </summary>
        string EndBoundary
        {
            [DispId(6)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(6)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        bool Enabled
        {
            [DispId(7)]
            get;
            [DispId(7)]
            [param: In]
            set;
        }
    }
}
