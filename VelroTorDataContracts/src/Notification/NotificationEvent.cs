/*
 * Base notification record. Its static constructor collects every non-abstract class that
 * implements INotificationEvent in the assembly defining that interface, including this class, and
 * GetKnownTypes hands that list to the data contract serializer. This lets any derived event be
 * sent where a NotificationEvent is declared. Subclasses only preset fields in their constructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Reflection;

namespace VelroTorDataContracts.Notification
{
    /// <summary>
    /// Base class for all notification events
    /// </summary>
    [KnownType("GetKnownTypes")]  // must have valid GetKnownTypes method when deriving from this class
    [DataContract]
    public class NotificationEvent : INotificationEvent
    {
        #region private vars
        private static List<Type> _types;
        #endregion

        #region static cc
        static NotificationEvent()
        {
            _types = new List<Type>();
            Type iType = typeof(INotificationEvent);
            Assembly a = Assembly.GetAssembly(typeof(INotificationEvent));
            foreach (Type type in a.GetTypes())
            {
                // No instance is created and no constructor is required here, so every concrete
                // implementing class is listed, whatever its constructors.
                if (!type.IsAbstract && type.IsClass && iType.IsAssignableFrom(type))
                {
                    _types.Add(type);
                }
            }
        }
        #endregion

        #region Methods
        public static Type[] GetKnownTypes()
        {
            return _types.ToArray();
        }
        #endregion

        #region Properties
        [DataMember]
        public String AppName { get; set; }
        [DataMember]
        public String EventID { get; set; }
        /// <summary>
        /// Plain construction leaves this at DateTime.MinValue, so it carries a real time only when
        /// a caller assigns one.
        /// </summary>
        [DataMember]
        public DateTime EventTime { get; set; }
        [DataMember]
        public String EventTitle { get; set; }
        [DataMember]
        public String EventDescription { get; set; }
        [DataMember]
        public String EventType { get; set; }
        [DataMember]
        public Boolean Persist { get; set; }
        #endregion
    }
}
