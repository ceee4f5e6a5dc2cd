/*
 * Inverts a boolean for one-way WPF bindings: true becomes false and false becomes true. Null or
 * any non-boolean input gives false, not true. ConvertBack throws NotSupportedException, so a
 * TwoWay binding fails when it writes back.
 */
using System;
using System.Windows.Data;

namespace eDoctor.Common.Converters
{
    public class BooleanToInverseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !(value is bool))
            {
                return false;
            }

            if ((bool)value)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
