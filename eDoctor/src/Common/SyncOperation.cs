/*
 * Sync operations, each with a Description string. Most strings repeat the member name, but NONE
 * maps to Operation_NONE, which also differs from the SyncType_NONE token of SyncType. Members run
 * from the base DAPI_SYNC, through multi-visit insertion and consumables prescribing, to a series
 * of named operations ending with PROSVASIS. The trailing comma after the last member is legal C#
 * and adds no member.
 */
using System.ComponentModel;

namespace eDoctor.Common
{
    public enum SyncOperation
    {
        [Description("Operation_NONE")]     NONE,
        [Description("DAPI_SYNC")]          DAPI_SYNC,
        [Description("DAPI_INSERT_MULTI_VISITS")]          DAPI_INSERT_MULTI_VISITS,
        [Description("ESYNTAG_SYNC")]          ESYNTAG_SYNC,
        [Description("DAPI_CONSUMABLES_PRESCRIBE")]          DAPI_CONSUMABLES_PRESCRIBE,
        [Description("PERSONAL_HEALTH_FOLDER")]          PERSONAL_HEALTH_FOLDER,
        [Description("SICK_ADMISSIONS_APP")]          SICK_ADMISSIONS_APP,
        [Description("FRAIL_GROUP_VACC")]          FRAIL_GROUP_VACC,
        [Description("HOUSE_VACC_CERTIFICATE")]          HOUSE_VACC_CERTIFICATE,
        [Description("INVOICE")]          INVOICE,
        [Description("MEDICAL_CERTIFICATE")]          MEDICAL_CERTIFICATE,
        [Description("STOP")]          STOP,
        [Description("MEDICAL_CAR")]          MEDICAL_CAR,
        [Description("PREGNANCY")]          PREGNANCY,
        [Description("MEDICAL_REQUEST")]          MEDICAL_REQUEST,
        [Description("PERSONAL_HEALTH_STUDENT_FOLDER")]          PERSONAL_HEALTH_STUDENT_FOLDER,
        [Description("ANTIFLU_CERTIFICATE")]          ANTIFLU_CERTIFICATE,
        [Description("CYSTIC_FIBROSIS")]          CYSTIC_FIBROSIS,
        [Description("KID_PATIENCE")]          KID_PATIENCE,
        [Description("COVID19_CERTIFICATE")]          COVID19_CERTIFICATE,
        [Description("KIDS_CERTIFICATE")]          KIDS_CERTIFICATE,
        [Description("KEPPA")]          KEPPA,
        [Description("MITROO_MYIKIS_ATROFIAS")]          MITROO_MYIKIS_ATROFIAS,
        [Description("PROSVASIS")]          PROSVASIS,
    }

}
