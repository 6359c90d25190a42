using System;

namespace WDUtilities
{
    /// <summary>
    /// A UTC time as whole seconds since 1970-01-01 (POSIX time), so times from file systems of
    /// different precision compare equal when they fall in the same second.
    /// </summary>
    public struct PosixDateTime : IEquatable<PosixDateTime>
    {
        #region private vars
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly uint _posixTime;
        #endregion

        #region CC's
        /// <summary>
        /// Takes a time; a local time is turned to UTC first. Times before 1970 give 0.
        /// </summary>
        public PosixDateTime(DateTime dateTime)
        {
            DateTime utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
            double seconds = Math.Floor((utc - Epoch).TotalSeconds);
            _posixTime = seconds <= 0 ? 0u : seconds >= uint.MaxValue ? uint.MaxValue : (uint)seconds;
        }

        public PosixDateTime(uint posixTime)
        {
            _posixTime = posixTime;
        }
        #endregion

        #region properties
        /// <summary>
        /// Seconds since 1970-01-01 UTC
        /// </summary>
        public uint PosixTime
        {
            get { return _posixTime; }
        }

        /// <summary>
        /// The time in UTC
        /// </summary>
        public DateTime DateTime
        {
            get { return Epoch.AddSeconds(_posixTime); }
        }
        #endregion

        #region operators
        public static implicit operator uint(PosixDateTime value)
        {
            return value._posixTime;
        }

        public static explicit operator DateTime(PosixDateTime value)
        {
            return value.DateTime;
        }

        public static bool operator ==(PosixDateTime a, PosixDateTime b)
        {
            return a._posixTime == b._posixTime;
        }

        public static bool operator !=(PosixDateTime a, PosixDateTime b)
        {
            return a._posixTime != b._posixTime;
        }

        public static bool operator <(PosixDateTime a, PosixDateTime b)
        {
            return a._posixTime < b._posixTime;
        }

        public static bool operator >(PosixDateTime a, PosixDateTime b)
        {
            return a._posixTime > b._posixTime;
        }
        #endregion

        #region public methods
        public bool Equals(PosixDateTime other)
        {
            return _posixTime == other._posixTime;
        }

        public override bool Equals(object obj)
        {
            return obj is PosixDateTime && Equals((PosixDateTime)obj);
        }

        public override int GetHashCode()
        {
            return _posixTime.GetHashCode();
        }

        public override string ToString()
        {
            return _posixTime.ToString();
        }
        #endregion
    }
}
