/*
 * Callback that delivers the list of visits found by a visit search.
 */
using Model.DoctorApi.GeneratedClassFromXSD.SearchVisits;
using System.Collections.Generic;

namespace eDoctor.Common
{
    public interface ISearchVisits
    {
        void setResultsVisits(List<SearchVisits> searchVisitsList);
    }
}
