namespace TaskScheduler
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Calls go through IDispatch by DispId, so each DispId must equal the COM interface's own;
    /// members not declared here cannot be reached.
    /// </summary>
    [ComImport, Guid("F5BC8FC5-536D-4F77-B852-FBC1356FDEB6"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITaskDefinition
    {
        IRegistrationInfo RegistrationInfo
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        ITriggerCollection Triggers
        {
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        ITaskSettings Settings
        {
            [DispId(7)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        IActionCollection Actions
        {
            [DispId(13)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
