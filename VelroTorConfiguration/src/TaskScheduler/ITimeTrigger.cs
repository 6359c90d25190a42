namespace TaskScheduler
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A trigger at a time; its members are ITrigger's.
    /// </summary>
    [ComImport, Guid("B45747E0-EBA7-4276-9F29-85C5BB300006"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITimeTrigger : ITrigger
    {
    }
}
