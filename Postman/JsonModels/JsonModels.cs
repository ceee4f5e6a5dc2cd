using System.ComponentModel;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Postman.JsonModels
{
    /// <summary>
    /// Marker texts that stand in a document field in place of a value.
    /// </summary>
    public enum JSON_OBJ_SPECIAL_VALUES
    {
        /// <summary>The field was not filled; the service keeps what it has.</summary>
        [Description("__NOT_SET__")]
        NOT_SET,
        /// <summary>The field is sent empty on purpose.</summary>
        [Description("__EMPTY__")]
        SPECIAL_EMPTY,
        /// <summary>The field does not apply to this document.</summary>
        [Description("__IGNORED__")]
        IGNORED_OBJECT,
        [Description("__NULL__")]
        __NULL__,
        [Description("null")]
        LBL_NULL,
        [Description("{}")]
        EMPTY_OBJECT
    }

    /// <summary>
    /// Codes of this program that the documents carry in place of the service's own.
    /// </summary>
    public enum HL7_CUSTOM_SPECIAL_VALUES
    {
        /// <summary>A medicine prescribed for a procedure plan, outside any treatment-protocol step.</summary>
        [Description("PROCEDURE_PLAN")]
        PROCEDURE_PLAN
    }

    public static class SpecialValuesExtensions
    {
        public static string GetEnumDescription(this JSON_OBJ_SPECIAL_VALUES value)
        {
            return Description(value);
        }

        public static string GetEnumDescription(this HL7_CUSTOM_SPECIAL_VALUES value)
        {
            return Description(value);
        }

        private static string Description(object value)
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }
    }

    public static class XMLandJsonUtils
    {
        /// <summary>
        /// Reads a JSON document (a template of a prescription, a reference...) from a file.
        /// </summary>
        public static JObject LoadJsonDocument(string strFilePathName)
        {
            return JObject.Parse(File.ReadAllText(strFilePathName));
        }
    }
}
