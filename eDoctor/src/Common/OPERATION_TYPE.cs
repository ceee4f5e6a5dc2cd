/*
 * Operations the application can request, each paired through its Description attribute with a
 * string token, such as search_visit_online for SEARCH_VISIT_ONLINE. Members cover searches, page
 * navigation, new and copied prescriptions and referrals, copies from an assistant, doctor and
 * patient sync, menu actions, login and printing. Integer values follow declaration order from
 * NONE at 0, so inserting or reordering members changes the values of those after it.
 */
namespace eDoctor.Common
{
    public enum OPERATION_TYPE
    {
        [System.ComponentModel.Description("NONE")] NONE,
        [System.ComponentModel.Description("search_visit_online")] SEARCH_VISIT_ONLINE,
        [System.ComponentModel.Description("goto_page_ref")] GOTO_PAGE_REF,
        [System.ComponentModel.Description("goto_page_pre")] GOTO_PAGE_PRE,
        [System.ComponentModel.Description("search_pre_online_for_edit")] SEARCH_PRE_ONLINE_FOR_EDIT,
        [System.ComponentModel.Description("search_pre_online_from_visit_for_edit")] SEARCH_PRE_ONLINE_FROM_VISIT_FOR_EDIT,
        [System.ComponentModel.Description("search_ref_online_from_visit_for_edit")] SEARCH_REF_ONLINE_FROM_VISIT_FOR_EDIT,
        [System.ComponentModel.Description("insert_med_treatment_protocols")] INSERT_MED_TREATMENT_PROTOCOLS,
        /// <summary>
        /// The token search_online does not follow the member name SEARCH_PRE_ONLINE, so conversion
        /// between token and member must go through the attribute, not the name.
        /// </summary>
        [System.ComponentModel.Description("search_online")] SEARCH_PRE_ONLINE,
        [System.ComponentModel.Description("new_pre_new_pat")] NEW_PATIENT_PRE,
        [System.ComponentModel.Description("new_pre_old_pat")] EXISTING_PATIENT_PRE,
        [System.ComponentModel.Description("copy_pre")] COPY_PRESCRIPTION,
        [System.ComponentModel.Description("copy_meds")] COPY_MEDICINES_FROM_ASSISTANT,
        [System.ComponentModel.Description("copy_diagnosis")] COPY_DIAGNOSES_FROM_ASSISTANT,
        [System.ComponentModel.Description("new_ref_new_pat")] NEW_PATIENT_REFERRAL,
        [System.ComponentModel.Description("new_ref_old_pat")] EXISTING_PATIENT_REFERRAL,
        [System.ComponentModel.Description("copy_exams")] COPY_EXAMINATIONS_FROM_ASSISTANT,
        [System.ComponentModel.Description("copy_icd10")] COPY_FAV_ICD10_FROM_ASSISTANT,
        [System.ComponentModel.Description("show_browser")] SHOW_BROWSER,
		[System.ComponentModel.Description("sync_doctor")] SYNC_DOCTOR,
		[System.ComponentModel.Description("show_patient_history")] SHOW_PATIENT_HISTORY,
		[System.ComponentModel.Description("sync_patient")] SYNC_PATIENT,
		/// <summary>
		/// These menu tokens use mixed case rather than snake_case, so they must be matched exactly
		/// as spelled.
		/// </summary>
		[System.ComponentModel.Description("ShowDevToolsActivated")] MENU_ITEM_SHOW_DEV_TOOLS,
		[System.ComponentModel.Description("CloseDevToolsActivated")] MENU_ITEM_CLOSE_DEV_TOOLS,
		[System.ComponentModel.Description("stopAutomationsActivated")] MENU_ITEM_STOP_AUTOMATIONS,
		[System.ComponentModel.Description("go_to_logout_and_login")] MENU_ITEM_GOTO_LOGOUT_AND_LOGIN,
		[System.ComponentModel.Description("login_if_needed")] LOGIN_IF_NEEDED,
        [System.ComponentModel.Description("print_prescription")] PRINT_PRESCRIPTION,
		[System.ComponentModel.Description("print_referral")] PRINT_REFERRAL,
		[System.ComponentModel.Description("print_visit")] PRINT_VISIT
    }
}
