namespace VelroTorConfiguration
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using WDLog;
    using VelroTorConfiguration.ViewModels;
    using WDUtilities;
    using DataContracts = VelroTorDataContracts.DeviceInfo;

    public class DeviceUserLoginParametersConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts an array of device username combo box and password box into a Tuple that
        /// contains the selected user and password box. 
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object retValue = null;

            try
            {
                // Needs exactly two values, user first and password box second; any other count
                // gives null.
                if (values != null && values.Length == 2)
                {
                    // A value of another type, such as an unset binding value before both sources
                    // resolve, makes a cast throw and the result null. Null entries pass into the
                    // tuple as they are.
                    retValue = new Tuple<DataContracts.User, ShowPasswordBox>((DataContracts.User)values[0], (ShowPasswordBox)values[1]);
                }
            }
            catch
            {
            }

            return retValue;
        }

        /// <summary>
        /// Convert back is not supported
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
