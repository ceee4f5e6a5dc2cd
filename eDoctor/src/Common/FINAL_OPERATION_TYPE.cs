/*
 * Three-valued enum with explicit values 0 to 2; each Description string repeats its member's
 * name.
 */
using System.ComponentModel;

namespace eDoctor.Common
{
    public enum FINAL_OPERATION_TYPE
    {
        [Description("NONE")]
        NONE = 0,

        [Description("GOTO_PATIENT_RECORD_VIEW")]
        GOTO_PATIENT_RECORD_VIEW = 1,

        [Description("GOTO_PATIENT_RECORD_VIEW_AND_AUTOCALL_WS")]
        GOTO_PATIENT_RECORD_VIEW_AND_AUTOCALL_WS = 2
    }
}
