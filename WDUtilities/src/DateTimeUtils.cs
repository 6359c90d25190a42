using System;

namespace WDUtilities
{
    /// <summary>
    /// Date and time helpers shared by the parts
    /// </summary>
    public static class DateTimeUtils
    {
        #region public methods
        /// <summary>
        /// Gives an hour of the day as two digits, e.g. "07" for 7.
        /// </summary>
        /// <param name="hour">The hour, 0 to 23</param>
        /// <returns>The two-digit hour</returns>
        public static String GetTwoDigitHour(int hour)
        {
            return hour.ToString("00");
        }

        /// <summary>
        /// Gives the hours of a day in the two-digit form, "00" to "23".
        /// </summary>
        /// <returns>The 24 two-digit hours in order</returns>
        public static String[] GetTwoDigitHourList()
        {
            String[] hours = new String[24];
            for (int hour = 0; hour < hours.Length; hour++)
            {
                hours[hour] = GetTwoDigitHour(hour);
            }
            return hours;
        }
        #endregion  // public methods
    }
}
