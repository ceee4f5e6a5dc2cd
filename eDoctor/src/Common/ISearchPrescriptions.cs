/*
 * Callback that delivers the list of prescriptions found by a prescription search.
 */
using Model.DoctorApi.GeneratedClassFromXSD.SearchPrescriptions;
using System.Collections.Generic;

namespace eDoctor.Common
{
    public interface ISearchPrescriptions
    {
        void setResultsPrescriptions(List<SearchPrescriptions> searchPrescriptionsList);
    }
}
