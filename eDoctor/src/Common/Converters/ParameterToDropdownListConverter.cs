/*
 * Builds the item list for a parameter's dropdown: LOOKUP and ENUM parameters get one
 * ParameterInDropdown per 'code;text' pair in the '#'-separated pool data, other styles get back
 * the raw current value string, and non-parameter objects pass through.
 */
using eDoctor.Common.Controls;
using Model.DoctorApi.GeneratedClassFromXSD.GetParameterOfTreatmentProtocolsByPatient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace eDoctor.Common.Converters
{
    public class ParameterToDropdownListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ProtocolParameterDTOItem)
            {
                ProtocolParameterDTOItem p = (ProtocolParameterDTOItem)value;
                if (p.protocolParamPool.style.Equals("LOOKUP") || p.protocolParamPool.style.Equals("ENUM"))
                {
                    List<ParameterInDropdown> lstParameters = new List<ParameterInDropdown>();
                    string[] t = p.protocolParamPool.data.Split(new char[] { '#' });
                    foreach (string i in t)
                    {
                        // Empty entries, such as the one after a trailing '#', are skipped rather
                        // than treated as errors, unlike in the display converters.
                        if (!i.Equals(""))
                        {
                            string[] k = i.Split(new char[] { ';' });
                            // Only the first two ';'-separated parts are used, so each non-empty
                            // entry needs at least one ';' and any extra parts are dropped.
                            ParameterInDropdown param = new ParameterInDropdown() { Num = k[0], Description = k[1] };
                            lstParameters.Add(param);
                        }
                    }
                    return lstParameters;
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
