/*
 * Callback contract pushing a list of social insurance page items to the implementer.
 */
using global::Model.DoctorApi.GeneratedClassFromXSD.SearchSocialInsurances;
using System.Collections.Generic;

namespace eDoctor.Common
{
    public interface IGetSocialInsurances
    {
        void PushMDSocialInsurances(List<PageItem> searchSocialInsurances);
    }
}
