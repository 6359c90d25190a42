/*
 * Packs exactly two bound values, a string and a ShowPasswordBox, into one Tuple so a
 * multi-binding can pass them as a single parameter. Any other count, null input or a failed cast
 * gives null, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using WDUtilities;

namespace VelroTorConfiguration
{
    public class LoginParametersConverter : IMultiValueConverter
    {
        public object Convert(object[] values,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            object result = null;
            try
            {
                if ((null != values) &&
                    (2 == values.Length))
                {
                    // Binding order matters: the first value must be the string and the second the
                    // ShowPasswordBox.
                    result = new Tuple<string, ShowPasswordBox>((string)values[0], (ShowPasswordBox)values[1]);
                }

            }
            catch
            {
            }

            return result;
        }

        public object[] ConvertBack(object value,
                                    Type[] targetTypes,
                                    object parameter,
                                    CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
