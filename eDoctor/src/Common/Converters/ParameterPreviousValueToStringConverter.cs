/*
 * Shows a protocol parameter's previous value as display text: for LOOKUP and ENUM styles the
 * stored code is looked up among the '#'-separated 'code;text' pairs of the pool data, while other
 * styles show the raw string.
 */
using eDoctor.Common.Controls;
using Model.DoctorApi.GeneratedClassFromXSD.GetParameterOfTreatmentProtocolsByPatient;
using System;
using System.Globalization;
using System.Windows.Data;

namespace eDoctor.Common.Converters
{
    public class ParameterPreviousValueToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ProtocolParameterDTOItem)
            {
                ProtocolParameterDTOItem p = (ProtocolParameterDTOItem)value;
                if (p.previousValue.Equals("")) return "";
                if (p.protocolParamPool.style.Equals("LOOKUP") || p.protocolParamPool.style.Equals("ENUM"))
                {
                    string[] t = p.protocolParamPool.data.Split(new char[] { '#' });
                    foreach (string i in t)
                    {
                        string[] k = i.Split(new char[] { ';' });
                        // Pairs are read in order, so for data '1;Yes#2;No' and previous value '2'
                        // the result is 'No', but an entry without exactly two parts, even an
                        // empty one after a trailing '#', returns the marker string first.
                        if (k.Length != 2) return "!ΣΦΑΛΜΑ!";
                        if (k[0].Equals(p.previousValue)) return k[1];

                    }
                    return "!ΣΦΑΛΜΑ!";
                }
                return p.previousValue;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
