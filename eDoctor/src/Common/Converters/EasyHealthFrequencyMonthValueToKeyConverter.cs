/*
 * Converts an integer to the key returned by GetMonthKey on a new EasyHealthFrequencyObject,
 * creating one object per call. Only a boxed int works; null or another type throws when unboxed.
 * ConvertBack throws NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace eDoctor.Common.Converters
{
    class EasyHealthFrequencyMonthValueToKeyConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            EasyHealthFrequencyObject easyhealthFrequency = new EasyHealthFrequencyObject();

            int intValue = (int)value;
            string strValue = easyhealthFrequency.GetMonthKey(intValue);

            return strValue;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
