/*
 * Mirrors the current-value display converter but binds the ProtocolParameterDTOItem from the
 * update-values model, so the read model's type of the same name passes through unconverted.
 */
using Model.DoctorApi.GeneratedClassFromXSD.UpdateValuesOfTreatmentProtocolsByPatient;
using System;
using System.Globalization;
using System.Windows.Data;

namespace eDoctor.Common.Converters
{
    public class UpdateParameterValueToStringConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {


            if (value is ProtocolParameterDTOItem)
            {
                ProtocolParameterDTOItem p = (ProtocolParameterDTOItem)value;
                // An empty value goes straight to empty text.
                if (p.value.Equals("")) return "";
                if (p.protocolParamPool.style.Equals("LOOKUP") || p.protocolParamPool.style.Equals("ENUM"))
                {
                    string[] t = p.protocolParamPool.data.Split(new char[] { '#' });
                    foreach (string i in t)
                    {
                        string[] k = i.Split(new char[] { ';' });
                        // As in the other display converters, pairs are checked in order, and a
                        // malformed entry or an unmatched code yields the marker string.
                        if (k.Length != 2) return "!ΣΦΑΛΜΑ!";
                        if (k[0].Equals(p.value)) return k[1];

                    }
                    return "!ΣΦΑΛΜΑ!";
                }
                return p.value;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
