/*
 * Callback that receives a list of referrals retrieved for result updating.
 */
using Postman.JsonGeneratedClasses.Referrals;
using System.Collections.Generic;

namespace eDoctor.Common
{
    public interface ISearchReferralsForUpdateResults
    {

        void ReferralsRetrieved(List<JSReferral> jsReferrals);


    }
}
