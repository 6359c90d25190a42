/*
 * Read-only contract for a notification: source application, event ID and type, time, title,
 * description, and whether the event should be persisted.
 */
using System;

namespace VelroTorDataContracts.Notification
{
    /// <summary>
    /// An interface for the notification interface
    /// </summary>
    public interface INotificationEvent
    {
        String AppName { get; }
        String EventID { get; }
        DateTime EventTime { get; }
        String EventTitle { get; }
        String EventDescription { get; }
        String EventType { get; }
        Boolean Persist { get; }
    }
}
