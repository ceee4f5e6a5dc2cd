using System;
using System.Collections.Generic;
using System.Linq;
using Postman.JsonModels;
using Postman.JsonGeneratedClasses.Prescriptions;

namespace Postman.Utils
{
    /// <summary>
    /// Turns the values of a prescription document into the text the screens show. A marker value
    /// (not set, empty, ignored, null) shows as nothing; a code without a label of its own shows as
    /// it is.
    /// </summary>
    public static class HL7ValueConverters
    {
        private static bool IsMarker(string value)
        {
            return string.IsNullOrEmpty(value)
                || Enum.GetValues(typeof(JSON_OBJ_SPECIAL_VALUES)).Cast<JSON_OBJ_SPECIAL_VALUES>().Any(v => v.GetEnumDescription() == value);
        }

        private static string Code(string value)
        {
            return IsMarker(value) ? "" : value;
        }

        /// <summary>"yyyyMMdd[HHmmss]" as dd/MM/yyyy.</summary>
        public static string getDisplayDate(string value)
        {
            DateTime? date = Util.ParseHL7Date(value);
            return date.HasValue ? date.Value.ToString("dd/MM/yyyy") : "";
        }

        /// <summary>
        /// The telephone out of the patient's contact field, which holds the e-mail and the
        /// telephone (each may carry its "mailto:"/"tel:" prefix) separated by spaces, commas or
        /// semicolons.
        /// </summary>
        public static string getDisplayTelephone(string value)
        {
            if (IsMarker(value))
                return "";
            IEnumerable<string> phones = value.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(part => !part.Contains("@") && !part.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
                .Select(part => part.StartsWith("tel:", StringComparison.OrdinalIgnoreCase) ? part.Substring(4) : part);
            return string.Join(", ", phones);
        }

        public static string getDisplayPrescType(string value)
        {
            return Code(value);
        }

        public static string getDisplayRepetitionType(string value)
        {
            return Code(value);
        }

        /// <summary>The frequency as its value followed by its unit.</summary>
        public static string getDisplayFrequency(string value)
        {
            return Code(value);
        }

        /// <summary>Monthly or two-month treatment, from the two "1"/"0" flags.</summary>
        public static string getDisplayTreatmentDurationType(string isMonthly, string isTwoMonth)
        {
            if (isTwoMonth == "1")
                return "Δίμηνη";
            if (isMonthly == "1")
                return "Μηνιαία";
            return "";
        }

        public static string getDisplayGenericSuggested(string value)
        {
            if (value == "1")
                return "ΝΑΙ";
            if (value == "0")
                return "ΟΧΙ";
            return "";
        }

        public static string getDisplayTreatmentProtocol(string value)
        {
            return Code(value);
        }

        /// <summary>The active substances as "code name", separated by commas.</summary>
        public static string getDisplayActiveSubstances(List<Value5> substances)
        {
            if (substances == null)
                return "";
            return string.Join(", ", substances
                .Select(s => (Code(s.epsosPrimeActiveSubstanceCode == null ? null : s.epsosPrimeActiveSubstanceCode.value) + " "
                    + Code(s.epsosPrimeActiveSubstanceName == null ? null : s.epsosPrimeActiveSubstanceName.value)).Trim())
                .Where(s => s.Length > 0));
        }

        /// <summary>The description of a kind of consumable, from the service's list.</summary>
        public static string getConsumableGroupLabel(string value)
        {
            if (IsMarker(value))
                return "";
            var type = AlvarelWS.getConsumablesTypes().FirstOrDefault(t => t.code == value);
            return type != null ? type.description : value;
        }

        public static string getConsumableDiseaseLabel(string value)
        {
            return Code(value);
        }
    }
}
