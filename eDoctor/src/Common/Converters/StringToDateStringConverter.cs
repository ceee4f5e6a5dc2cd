/*
 * Formats compact timestamp strings as day-month-year text for display and leaves anything that
 * does not parse unchanged.
 */
using eDoctor.Common.Controls;
using Model.DoctorApi.GeneratedClassFromXSD.GetParameterOfTreatmentProtocolsByPatient;
using Postman.JsonModels;
using System;
using System.Globalization;
using System.Windows.Data;

namespace eDoctor.Common.Converters
{
    public class StringToDateStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, empty and the string equal to the EMPTY_OBJECT special value's description all
            // display as empty.
            if (value == null || value.ToString().Length == 0 || value.ToString() == Utilities.Utils.GetEnumDescription(JSON_OBJ_SPECIAL_VALUES.EMPTY_OBJECT)) return "";
            string val = value.ToString();
            DateTime myDateTime;
            // The fourteen-digit timestamp form is tried first, then the eight-digit date form;
            // both must match exactly, and any time of day is dropped from the output.
            if (DateTime.TryParseExact(val, "yyyyMMddHHmmss", CultureInfo.GetCultureInfo("el-GR"), DateTimeStyles.None, out myDateTime))
            {
                val = myDateTime.ToString("dd-MM-yyyy");
            }
            else if (DateTime.TryParseExact(val, "yyyyMMdd", CultureInfo.GetCultureInfo("el-GR"), DateTimeStyles.None, out myDateTime))
            {
                val = myDateTime.ToString("dd-MM-yyyy");
            }
            return val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
