/*
 * Callback contract for a patient history search: raw service responses keyed by string, plus
 * pages of prescription and referral history.
 */
using Postman.JsonGeneratedClasses.Prescriptions;
using Postman.JsonGeneratedClasses.Referrals;
using System.Collections.Generic;

namespace eDoctor.Common
{
    public interface ISearchHistory
    {

        /// <summary>
        /// The values are typed object, so an implementer must cast each response according to its
        /// key.
        /// </summary>
        void SetPatientHistoryResponses(Dictionary<string, object> wsResponses);

        void SetPrescriptionsHistoryPage(List<JSPrescription> jsPrescriptions);

        void SetReferralsHistoryPage(List<JSReferral> jsReferrals);

    }
}
