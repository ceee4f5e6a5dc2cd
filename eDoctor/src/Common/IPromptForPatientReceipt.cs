/*
 * Callback that hands over patient info, from which an email is set.
 */
using Model.DoctorApi.GeneratedClassFromXSD.SearchPatientInfo;

namespace eDoctor.Common
{
    public interface IPromptForPatientReceipt
    {

        void SetPatientEmail(SearchPatientInfo searchPatientInfo);
    }
}
