/*
 * Shows a protocol parameter's current value as display text, resolving LOOKUP and ENUM codes to
 * the text of the matching 'code;text' pair in the '#'-separated pool data and returning other
 * styles' values as stored.
 */
using eDoctor.Common.Controls;
using Model.DoctorApi.GeneratedClassFromXSD.GetParameterOfTreatmentProtocolsByPatient;
using System;
using System.Globalization;
using System.Windows.Data;

namespace eDoctor.Common.Converters
{
    public class ParameterValueToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ProtocolParameterDTOItem)
            {
                ProtocolParameterDTOItem p = (ProtocolParameterDTOItem)value;
                if (p.value.Equals("")) return "";
                if (p.protocolParamPool.style.Equals("LOOKUP") || p.protocolParamPool.style.Equals("ENUM"))
                {
                    string[] t = p.protocolParamPool.data.Split(new char[] { '#' });
                    foreach (string i in t)
                    {
                        string[] k = i.Split(new char[] { ';' });
                        // The first malformed entry met before a match returns the marker string,
                        // and an unmatched code also ends in the marker once the loop finishes.
                        if (k.Length != 2) return "!ΣΦΑΛΜΑ!";
                        if (k[0].Equals(p.value)) return k[1];

                    }
                    return "!ΣΦΑΛΜΑ!";
                }
                return p.value;
            }
            return value;
        }

        /// <summary>
        /// Converting back is not supported, so bindings using this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
