/*
 * Shows a boolean as the Greek word for yes ("Ναι") or no ("Όχι"). A null or non-boolean value
 * shows as "-".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace eDoctor.Common.Converters
{
    public class BooleanToYesNoConverter2 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is bool)
                {
                    bool val = (bool)value;

                    return val ? "Ναι" : "Όχι";
                }
            }
            catch
            {
                return "-";
            }

            return "-";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Reverses the mapping. Only the exact text "Ναι" gives true; null, "Όχι", "-" or
                // any other text gives false.
                return value?.ToString() == "Ναι";
            }
            catch
            {
                return "aaa";
            }
        }
    }
}
