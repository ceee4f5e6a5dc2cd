/*
 * Actions started for a patient: new, edit or repeat prescriptions and referrals, history, record
 * display, questionnaire and referral pack, with NONE as 0.
 */
namespace eDoctor.ViewModel
{
    public enum PatientOperation
    {
        NONE,

        NEW_PRESCRIPTION,
        NEW_PRESCRIPTION_CONSUMABLES,
        EDIT_PRESCRIPTION,

        NEW_REFERRAL,

        REPEAT_PRESCRIPTION,
        REPEAT_PRESCRIPTION_CONSUMABLES,
        REPEAT_REFERRAL,

        HISTORY,
        SHOW_RECORD,
        QUESTIONNAIRE,
        USE_REFERRAL_PACK
    }
}
