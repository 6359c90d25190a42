namespace TaskScheduler
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Task Scheduler object (CLSID 0F87369F-A4E5-4CFC-BD3E-73E6154572DD) as its ITaskService.
    /// </summary>
    [ComImport, Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85"), TypeIdentifier]
    public interface TaskScheduler : ITaskService
    {
    }
}
