/*
 * Callback contract with one method asking the implementer to collect override reasons for the
 * listed violations.
 */
using eDoctor.Entities;
using Model.DoctorApi.GeneratedClassFromXSD.SearchOverrideTypes;
using Postman.Services;
using System.Collections.Generic;

namespace eDoctor.Common
{
    public interface IEditVisitInQuota
    {
        void OverrideReasonsNeeded(List<ViolationDetail> violationDetails, List<PageItem> overrideTypes);
    }
}
