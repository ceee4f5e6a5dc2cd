/*
 * Callback that delivers the list of referrals found by a referral search.
 */
using Model.DoctorApi.GeneratedClassFromXSD.SearchReferrals;
using System.Collections.Generic;

namespace eDoctor.Common
{
    public interface ISearchReferrals
    {
        void setResultsReferrals(List<SearchReferrals> searchReferralsList);
    }
}
