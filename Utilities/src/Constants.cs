/*
 * Declares three enums with explicit numeric values; APP_CONFIG_PREFIX_VAVUES also tags each
 * member with a Description string.
 */
using System.ComponentModel;

namespace Utilities
{
    public enum APP_CONFIG_PREFIX_VAVUES
    {
        /// <summary>
        /// The Description text differs from the member name, so code reading it by reflection gets
        /// this string rather than ToString().
        /// </summary>
        [Description("_TestSite_")]
        _TESTSITE_ = 0,

        [Description("_PreProductionSite_")]
        _PREPRODUCTIONSITE_ = 1,

        [Description("RealSite")]
        REALSITE = 2,

    }

    public enum WS_LogLevelCodes
    {
        NONE = 0,
        ALL = 1,
        ALWAYS = 2,
        CALLING_WS = 3,
        PARSING_WS_RESPONSE = 4
    }

    public enum QRMethodType
    {
        BigQR = 0,
        Service = 1
    }

}
